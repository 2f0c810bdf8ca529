/*
 * Loads tests/scene.fbx from the build output into a scene for each test instance and checks what
 * the library reads from it and writes for it. The private properties reach nodes and meshes by
 * child position, so they depend on the file's order. The capture helper swaps standard output or
 * standard error for a StringWriter around one action, which lets printed hierarchies and logged
 * errors be compared as strings. The facts cover the node tree, transforms, geometry, UV layers,
 * materials, hierarchy text, transform tags, published file layout and vertex layout descriptions.
 */
using System ;
using System.Globalization ;
using System.IO ;
using System.Linq ;
using System.Runtime.InteropServices ;
using UnityEngine ;
using Xunit ;

/// <summary>
/// The jobs of the library, run as its caller does on tests/scene.fbx: Parent (a Null with a
/// translation) holds Child (mesh Quad: rotation, scale, normals, one UV layer, material Red with
/// texture wood.png); Other holds mesh Triangle, which has no material.
/// </summary>
public class FBXFileTests
{
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileScene_load ( string fileName ) ;

    private static FBXFileScene load ( string fileName )
    {
        // Joining with AppContext.BaseDirectory finds the file next to the test binaries, whatever
        // the working directory is.
        return new FBXFileScene( FBXFileScene_load( Path.Combine( AppContext.BaseDirectory, fileName ) ) ) ;
    }

    /// <summary>
    /// xUnit creates a new class instance for each Fact, so every test loads its own scene, and
    /// publish paths set in one test do not leak into another.
    /// </summary>
    private readonly FBXFileScene scene = load( "scene.fbx" ) ;

    private FBXFileNode parent { get { return scene.rootNode.nodeList[ 0 ] ; } }

    private FBXFileNode child { get { return parent.nodeList[ 0 ] ; } }

    private FBXFileMesh quad { get { return child.mesh ; } }

    private FBXFileMesh triangle { get { return scene.rootNode.nodeList[ 1 ].mesh ; } }

    /// <summary>
    /// The finally block restores the real writer even if the action throws, so later tests still
    /// print to the console.
    /// </summary>
    private static string capture ( Action action, bool error )
    {
        StringWriter writer = new StringWriter( ) ;
        TextWriter old = error ? Console.Error : Console.Out ;
        if ( error ) Console.SetError( writer ) ; else Console.SetOut( writer ) ;
        try {
            action( ) ;
        } finally {
            if ( error ) Console.SetError( old ) ; else Console.SetOut( old ) ;
        }
        return writer.ToString( ) ;
    }

    [ Fact ]
    public void sceneBuildsTheWholeNodeTree ( )
    {
        Assert.Equal( new[ ] { "Parent", "Other" }, scene.rootNode.nodeList.Select( node => node.nodeName ) ) ;
        Assert.Equal( "Child", child.nodeName ) ;
        Assert.Same( parent, child.parentNode ) ;
        Assert.Same( scene.rootNode, parent.parentNode ) ;
        Assert.Null( scene.rootNode.parentNode ) ;
    }

    [ Fact ]
    public void unreadableFileGivesNullRootAndLogsIt ( )
    {
        FBXFileScene missing = null ;
        // The lambda assigns missing, so it holds the scene after capture returns, and the error
        // text is read from standard error.
        string log = capture( ( ) => missing = load( "missing.fbx" ), true ) ;
        Assert.Null( missing.rootNode ) ;
        Assert.Contains( "Root node is null", log ) ;
    }

    [ Fact ]
    public void nodeReadsTransformAndType ( )
    {
        Assert.Equal( new Vector3( 1, 2, 3 ), parent.position ) ;
        Assert.Equal( 90f, child.rotation.z, 3 ) ;
        Assert.Equal( new Vector3( 2, 2, 2 ), child.scale ) ;
        // A quarter turn about z is the quaternion (0, 0, sin 45°, cos 45°), so z and w are both
        // √0.5, about 0.7071.
        Assert.Equal( Math.Sqrt( 0.5 ), child.rotQuat.z, 4 ) ;
        Assert.Equal( Math.Sqrt( 0.5 ), child.rotQuat.w, 4 ) ;
        // T * R * S: a quarter turn around z, scaled by 2, translated by the parent's position.
        Assert.Equal( -2f, child.matrix[ 0, 1 ], 4 ) ;
        // The x axis turned a quarter about z points along y and is scaled by 2, so column 0 is
        // (0, 2, …); y turns to −x, giving −2 at [0, 1].
        Assert.Equal( 2f, child.matrix[ 1, 0 ], 4 ) ;
        // Row 1, column 3 holds the y translation, which is 2 from Parent's position (1, 2, 3).
        Assert.Equal( 2f, parent.matrix[ 1, 3 ] ) ;
        Assert.Equal( FBXNodeType.Mesh, child.currentType ) ;
        Assert.Equal( FBXNodeType.Null, parent.currentType ) ;
        // The root carries no type: Unknown is folded into Null.
        Assert.Equal( FBXNodeType.Null, scene.rootNode.currentType ) ;
    }

    [ Fact ]
    public void nodeFindsItsSceneMesh ( )
    {
        Assert.Equal( "Quad", quad.meshName ) ;
        Assert.Same( quad, child.mesh ) ;
        Assert.Null( parent.mesh ) ;
    }

    [ Fact ]
    public void meshReadsGeometry ( )
    {
        Assert.Equal( 2, quad.polygonSize ) ;
        Assert.True( quad.isCCW ) ;
        Assert.Equal( 4, quad.controlPoints.Count ) ;
        Assert.Contains( quad.controlPoints, point => point.position.Equals( new Vector3( 1.5f, 0, 0 ) ) ) ;
        Assert.Contains( new Vector3( 1.5f, 1, 0 ), quad.vertices ) ;
        // Two triangles of three indices each give 6 indices over 4 vertices.
        Assert.Equal( 6, quad.indices.Count ) ;
        // positions is the vertex list expanded through the index list, one entry per index.
        Assert.Equal( quad.indices.Select( index => quad.vertices[ ( int )index ] ), quad.positions ) ;
        Assert.All( quad.normals, normal => Assert.Equal( new Vector3( 0, 0, 1 ), normal ) ) ;
        Assert.Equal( 4, quad.normals.Count ) ;
    }

    [ Fact ]
    public void meshReadsUVLayers ( )
    {
        Assert.Single( quad.UVs ) ;
        Assert.Contains( new Vector2( 1, 0.5f ), quad.uvPositionsForLayer( 0 ) ) ;
        Assert.Equal( 4, quad.uvPositionsForLayer( 0 ).Length ) ;
        // The quad has only UV layer 0, so asking for layer 1 throws.
        Assert.Throws<ArgumentOutOfRangeException>( ( ) => quad.uvPositionsForLayer( 1 ) ) ;
    }

    [ Fact ]
    public void meshReadsMaterialsAndColor ( )
    {
        Assert.Equal( 1, quad.materialCount ) ;
        Assert.Equal( "Red", quad.materials[ 0 ].materialName ) ;
        Assert.Equal( "wood.png", quad.materials[ 0 ].textureFileName ) ;
        Assert.Equal( new Color( 1, 0.5f, 0 ), quad.color ) ;
        Assert.True( quad.useColor ) ;
        // A mesh without a material gets the default 0.8 grey, which is no colour of its own.
        Assert.Equal( string.Empty, triangle.materials[ 0 ].textureFileName ) ;
        Assert.Equal( new Color( 0.8f, 0.8f, 0.8f ), triangle.color ) ;
        Assert.False( triangle.useColor ) ;
    }

    [ Fact ]
    public void libraryHierarchyIsTextAndLog ( )
    {
        Assert.Equal( "RootNode\n\tParent\n\t\tChild\n\tOther\n", scene.rootNode.getLibraryIerarchy( 0 ) ) ;
        // Starting at depth 1 gives Parent one tab and Child two, and Other is not printed because
        // only Parent's subtree is walked.
        Assert.Equal( "\tParent\n\t\tChild\n", capture( ( ) => parent.printLibraryIerarchy( 1 ), false ) ) ;
    }

    [ Fact ]
    public void platformHierarchyFollowsTheIndex ( )
    {
        // Depth 1 prefixes every line with one more tab than the same call at depth 0.
        Assert.Equal( "\tRootNode\n\t\tParent\n\t\t\tChild\n\t\tOther\n", scene.rootNode.getPlatformIerarchy( 1 ) ) ;
    }

    [ Fact ]
    public void nodeTransformTagIsItsLocalMatrix ( )
    {
        // The 16 numbers read row by row: identity rotation and scale, with the translation 1, 2,
        // 3 in the fourth column.
        Assert.Equal( "1 0 0 1 0 1 0 2 0 0 1 3 0 0 0 1", parent.getTransformTag( ) ) ;
    }

    [ Fact ]
    public void meshesArePublishedInARow ( )
    {
        // A fresh temporary folder keeps files from other runs from affecting the sizes checked
        // below.
        string outDir = Directory.CreateTempSubdirectory( ).FullName ;
        quad.setPublishPaths( "quad.bin", outDir ) ;
        quad.publish( 0 ) ;
        triangle.setPublishPaths( "triangle.bin", outDir ) ;
        triangle.publish( quad.getLastSurfaceIndex( ) ) ;

        Assert.Equal( ( ulong )quad.vertices.Count, quad.getLastSurfaceIndex( ) ) ;
        // The quad is 4 vertices × 32 bytes plus 6 indices × 4 bytes, which is 152 bytes.
        Assert.Equal( 4 * 32 + 6 * 4, new FileInfo( Path.Combine( outDir, "quad.bin" ) ).Length ) ;
        byte[ ] file = File.ReadAllBytes( Path.Combine( outDir, "triangle.bin" ) ) ;
        // The triangle has positions only: 3 × 12 bytes of vertices, so its index data starts at
        // byte 36, then 3 × 4 bytes of indices, 48 bytes in all.
        Assert.Equal( 3 * 12 + 3 * 4, file.Length ) ;
        // The triangle's indices follow on from the quad's vertices.
        Assert.Equal( triangle.indices.Select( index => index + 4 ), Enumerable.Range( 0, 3 ).Select( index => BitConverter.ToUInt32( file, 36 + 4 * index ) ) ) ;
    }

    [ Fact ]
    public void meshDescribesItsLayout ( )
    {
        // 32 is float3 position (12) + float3 normal (12) + float2 uv (8).
        Assert.Equal( "32", quad.getSizePerVertex( ) ) ;
        Assert.Equal( "position normal uv", quad.getInputs( ) ) ;
        Assert.Equal( "float3 float3 float2", quad.getFormats( ) ) ;
        Assert.Equal( "position", triangle.getInputs( ) ) ;
        Assert.Equal( "12", triangle.getSizePerVertex( ) ) ;
        // The global transform of Child: the parent's translation, then a quarter turn scaled by 2.
        float[ ] transform = quad.getTransform( ).Split( ' ' ).Select( number => float.Parse( number, CultureInfo.InvariantCulture ) ).ToArray( ) ;
        // In row-major order, elements 3, 7 and 11 are the translation column (1, 2, 3), and
        // element 1 is row 0, column 1 of the scaled quarter turn.
        Assert.Equal( new[ ] { -2f, 1f, 2f, 3f }, new[ ] { transform[ 1 ], transform[ 3 ], transform[ 7 ], transform[ 11 ] } ) ;
    }
}
