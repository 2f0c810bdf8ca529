/*
 * Loads the FBX file named by the first argument through the native plug-in and wraps the returned
 * pointer in an FBXFileScene, stopping with exit code 1 when arguments are missing or the root
 * node is null. It prints both hierarchy texts, lets the plug-in print one too, then walks the
 * node tree depth-first. Each mesh is published into the output folder, and one ulong start index
 * is threaded through the whole walk by reference. Each mesh's publish therefore starts where the
 * previous mesh's last surface index ended.
 */
using System ;
using System.IO ;
using System.Runtime.InteropServices ;
using UnityEngine ;

/// <summary>
/// This example does the caller's part: it loads an FBX file through the native plug-in, hands the
/// scene to FBXFileScene, prints its hierarchies, nodes and meshes, and publishes each mesh into
/// the output folder.
/// </summary>
public static class Example
{
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileScene_load ( string fileName ) ;

    public static int Main ( string[ ] args )
    {
        // Both the FBX path and the output folder are required, so fewer than two arguments is a
        // usage error.
        if ( args.Length < 2 ) {
            Console.Error.WriteLine( "usage: dotnet run --project example -- FILE.fbx OUTPUT_FOLDER" ) ;
            return 1 ;
        }

        FBXFileScene scene = new FBXFileScene( FBXFileScene_load( args[ 0 ] ) ) ;
        // A file the plug-in cannot read yields a scene whose root is null (the tests check this),
        // and every step below would dereference it.
        if ( scene.rootNode == null ) {
            return 1 ;
        }

        // Depth 0 gives the root no leading tab, and each level of children adds one.
        Console.Write( "library hierarchy:\n" + scene.rootNode.getLibraryIerarchy( 0 ) ) ;
        Console.Write( "platform hierarchy:\n" + scene.rootNode.getPlatformIerarchy( 0 ) ) ;
        Console.WriteLine( "printed by the plug-in:" ) ;
        scene.rootNode.printPlatformIerarchy( ) ;

        // Publishing writes into this folder, so it must exist first; CreateDirectory does nothing
        // when it already exists.
        Directory.CreateDirectory( args[ 1 ] ) ;
        ulong startIndex = 0 ;
        // The walk is pre-order: a node is printed and its mesh published before any of its
        // children.
        printNode( scene.rootNode, args[ 1 ], ref startIndex ) ;
        return 0 ;
    }

    private static void printNode ( FBXFileNode node, string outDir, ref ulong startIndex )
    {
        FBXFileMesh mesh = node.mesh ;
        Console.WriteLine( "node " + node.nodeName + ": type " + node.currentType + ", position " + text( node.position ) + ", rotation " + text( node.rotation ) + ", scale " + text( node.scale ) + ", mesh " + ( mesh == null ? "none" : mesh.meshName ) ) ;
        Console.WriteLine( "  transform tag " + node.getTransformTag( ) ) ;

        if ( mesh != null ) {
            Console.WriteLine( "  mesh " + mesh.meshName + ": polygons " + mesh.polygonSize + ", isCCW " + mesh.isCCW + ", control points " + mesh.controlPoints.Count + ", indices " + mesh.indices.Count + ", vertices " + mesh.vertices.Count + ", normals " + mesh.normals.Count + ", UV layers " + mesh.UVs.Count + ", positions " + mesh.positions.Count ) ;
            foreach ( FBXFileMaterial material in mesh.materials )
            {
                Console.WriteLine( "  material " + material.materialName + ", texture '" + material.textureFileName + "'" ) ;
            }
            Console.WriteLine( "  color (" + mesh.color.r + ", " + mesh.color.g + ", " + mesh.color.b + "), useColor " + mesh.useColor ) ;

            // The paths must be set before publish, and here the file name is simply the mesh name
            // inside the output folder.
            mesh.setPublishPaths( mesh.meshName, outDir ) ;
            mesh.publish( startIndex ) ;
            // For example, a 4-vertex quad published from 0 reports 4, so a triangle published
            // next has its indices stored as 4, 5 and 6.
            startIndex = mesh.getLastSurfaceIndex( ) ;
            Console.WriteLine( "  published " + Path.Combine( outDir, mesh.meshName ) + ", next start index " + startIndex ) ;
            Console.WriteLine( "  size per vertex " + mesh.getSizePerVertex( ) + ", inputs " + mesh.getInputs( ) + ", formats " + mesh.getFormats( ) ) ;
            Console.WriteLine( "  transform " + mesh.getTransform( ) ) ;
        }

        foreach ( FBXFileNode child in node.nodeList )
        {
            printNode( child, outDir, ref startIndex ) ;
        }
    }

    private static string text ( Vector3 vector )
    {
        return "(" + vector.x + ", " + vector.y + ", " + vector.z + ")" ;
    }
}
