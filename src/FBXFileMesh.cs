/*
 * Wraps a native mesh handle from the FBXSDKMacOSLibrary plugin and copies its data into managed
 * Unity types. The constructor stores the pointer and then parses everything at once: the name,
 * polygon size and winding come first, and then each init method fills its own collection through
 * count-then-index native calls. Each init method reads only from the native side and writes only
 * its own fields, so none depends on another's output. After construction the same pointer is
 * still used by the publishing calls and the string getters, which query the plugin again on every
 * call, so the native mesh must stay alive as long as this object is used.
 */
using System ;
using System.Runtime.InteropServices ;
using System.Collections.Generic ;
using UnityEngine ;
using AOT ;

/// <summary>
/// This class represent an FBX mesh file. It extract and parse
/// all informations information about the given FBXFile mesh.
/// </summary>
public class FBXFileMesh
{
    #region EXTERN_METHODS
    /// <summary>
    /// Every import below takes the native mesh pointer first, and most are used in pairs: a count
    /// call, then a per-index getter looped from 0 to count minus 1.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetControlPointCount ( System.IntPtr mesh ) ;

    /// <summary>
    /// The returned pointer may be zero; initControlPoints skips such entries.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern System.IntPtr FBXFileMesh_GetControlPointWithIndex ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetPolygonsSize ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetMaterialsCount ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern System.IntPtr FBXFileMesh_GetMaterialWithIndex ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetUVLayerCount ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetUVLayerIndexesCount ( System.IntPtr mesh, int layer ) ;

    /// <summary>
    /// UV coordinates are read one component per call, addressed by layer and by point index within
    /// that layer.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetUVLayerX ( System.IntPtr mesh, int layer, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetUVLayerY ( System.IntPtr mesh, int layer, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetColorR ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetColorG ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetColorB ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetIndicesCount ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern uint FBXFileMesh_GetIndiceWithIndex ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetNormalsCount ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetNormalX ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetNormalY ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetNormalZ ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetVerticeCount ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetVerticeX ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetVerticeY ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetVerticeZ ( System.IntPtr mesh, int index ) ;

    /// <summary>
    /// Returns a pointer to a native ANSI string, which processMesh converts with
    /// Marshal.PtrToStringAnsi.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileMesh_GetName ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileMesh_GetPositionsCount ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetPositionX ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetPositionY ( System.IntPtr mesh, int index ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern float FBXFileMesh_GetPositionZ ( System.IntPtr mesh, int index ) ;

    /// <summary>
    /// With no MarshalAs attribute, the bool result is marshaled as a four-byte Win32 BOOL, so any
    /// nonzero value reads as true.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern bool FBXFileMesh_GetIsCCW ( System.IntPtr mesh ) ;

    /// <summary>
    /// With the DllImport default character set, both strings are passed to native code as ANSI.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern void FBXFileMesh_SetPublishPaths ( System.IntPtr mesh, string fileName, string outDir ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern void FBXFileMesh_Publish ( System.IntPtr mesh, ulong startIndex ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern uint FBXFileMesh_GetSizePerVertex ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileMesh_GetInputs ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileMesh_GetFormats ( System.IntPtr mesh ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileMesh_GetTransform ( System.IntPtr mesh ) ;

    /// <summary>
    /// Native result is uint; getLastSurfaceIndex widens it to ulong without loss.
    /// </summary>
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern uint FBXFileMesh_GetLastSurfaceIndex ( System.IntPtr mesh ) ;
    #endregion EXTERN_METHODS

    #region VARIABLES
    /// <summary>
    /// The FBX mesh pointer.
    /// </summary>
    private IntPtr mFBXMesh = IntPtr.Zero ;

    public bool isExported ;

    /// <summary>
    /// This is the mesh name.
    /// </summary>
    public string meshName = string.Empty ;

    /// <summary>
    /// This is material count for this mesh.
    /// </summary>
    public int materialCount ;

    /// <summary>
    /// It is color from mesh and material.
    /// </summary>
    public Color color = Color.white ;

    /// <summary>
    /// This is boolean variable which determine is
    /// we use color or texture from material to colorize our polygons.
    /// </summary>
    public bool useColor = false ;

    /// <summary>
    /// Set once in processMesh from FBXFileMesh_GetPolygonsSize.
    /// </summary>
    public int polygonSize = 0 ;

    /// <summary>
    /// Usefull variable which represent its meshes a counter-clocwise mesh or not.
    /// </summary>
    public bool isCCW = false ;
    #endregion VARIABLES

    #region COLLECTIONS
    /// <summary>
    /// This is collection with control points retrieved on parsing.
    /// </summary>
    public List<FBXFileControlPoint> controlPoints = new List<FBXFileControlPoint>( ) ;

    /// <summary>
    /// This is collection with indices retrieved on parsing.
    /// </summary>
    public List<uint> indices = new List<uint>( ) ;

    /// <summary>
    /// This is UVs collections for each UV map for mesh.
    /// </summary>
    public List<List<Vector2>> UVs = new List<List<Vector2>>( ) ;

    /// <summary>
    /// This is materials collection for mesh.
    /// </summary>
    public List<FBXFileMaterial> materials = new List<FBXFileMaterial>( ) ;

    /// <summary>
    /// This is normals collection.
    /// </summary>
    public List<Vector3> normals = new List<Vector3>( ) ;

    /// <summary>
    /// This is vertices collection.
    /// </summary>
    public List<Vector3> vertices = new List<Vector3>( ) ;

    /// <summary>
    /// This is positions collection.
    /// </summary>
    public List<Vector3> positions = new List<Vector3>( ) ;
    #endregion COLLECTIONS

    #region METHODS
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="mesh">This parameter describe mesh pointer from platform plugin.</param>
    public FBXFileMesh ( System.IntPtr mesh )
    {
        // The pointer must be stored before processMesh, because every init method passes mFBXMesh
        // to the plugin.
        mFBXMesh = mesh ;
        // All parsing happens here, so a fully built object already holds every collection.
        processMesh( ) ;
    }

    /// <summary>
    /// Return UVs for layer.
    /// </summary>
    /// <param name="layer">This is layer index.</param>
    public Vector2[ ] uvPositionsForLayer ( int layer )
    {
        // Returns a new array copied from the layer list; a layer outside 0 to UVs.Count minus 1
        // throws ArgumentOutOfRangeException.
        return UVs[ layer ].ToArray( ) ;
    }

    /// <summary>
    /// Compares raw native addresses; FBXFileScene.meshForPtr uses this to find the managed wrapper
    /// for a pointer obtained from a node.
    /// </summary>
    public bool isEqualMeshPointer ( System.IntPtr pointer )
    {
        return mFBXMesh == pointer ;
    }

    /// <summary>
    /// This method initialize all data in for current mesh.
    /// </summary>
    private void processMesh ( )
    {
        System.IntPtr pntrMeshName = FBXFileMesh_GetName( mFBXMesh ) ;
        // Marshal.PtrToStringAnsi returns null for a zero pointer, so meshName can end up null
        // instead of its empty default.
        meshName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi( pntrMeshName ) ;

        polygonSize      = FBXFileMesh_GetPolygonsSize( mFBXMesh ) ;
        isCCW            = FBXFileMesh_GetIsCCW( mFBXMesh ) ;

        // Materials and colour are read last; the other steps fill separate lists, so their
        // relative order does not change the result.
        initControlPoints( ) ;
        initPolygons( ) ;
        initVertices( ) ;
        initNormals( ) ;
        initUVs( ) ;
        initPositions( ) ;
        initMaterials( ) ;
    }

    /// <summary>
    /// This method initialize controlpoints.
    /// </summary>
    private void initControlPoints ( )
    {
        // Zero pointers are skipped, so controlPoints.Count can be smaller than controlPointCount,
        // and later points then sit at lower list positions than their native indices.
        int controlPointCount = FBXFileMesh_GetControlPointCount( mFBXMesh ) ;

        for ( int controlPointIndex = 0; controlPointIndex < controlPointCount; ++controlPointIndex )
        {
            System.IntPtr pointer = FBXFileMesh_GetControlPointWithIndex( mFBXMesh, controlPointIndex ) ;

            if ( pointer != System.IntPtr.Zero )
            {
                FBXFileControlPoint controlPoint = new FBXFileControlPoint( pointer ) ;
                controlPoints.Add( controlPoint ) ;
            }
        }
    }

    /// <summary>
    /// This method initialize polygons.
    /// </summary>
    private void initPolygons ( )
    {
        int indexCount = FBXFileMesh_GetIndicesCount( mFBXMesh ) ;

        // Clearing first and then padding with zeros makes the list exactly indexCount long; for
        // example, a count of 6 gives six zeros, and each is then replaced by the native value at
        // the same position.
        indices.Clear( ) ;
        // Fill in null-useless data.
        for ( int indiceIndex = 0; indiceIndex < indexCount; ++indiceIndex )
        {
            indices.Add( 0 ) ;
        }

        // Each slot is overwritten in place, so list position i always holds native index i.
        for ( int indiceIndex = 0; indiceIndex < indexCount; ++indiceIndex )
        {
            indices[ indiceIndex ] = FBXFileMesh_GetIndiceWithIndex( mFBXMesh, indiceIndex ) ;
        }
    }

    /// <summary>
    /// This method parse materials for current mesh.
    /// </summary>
    private void initMaterials ( )
    {
        // Every index up to materialCount gets a material, with no zero-pointer check, so after
        // construction materials.Count equals materialCount.
        materialCount = FBXFileMesh_GetMaterialsCount( mFBXMesh ) ;

        for ( int materialIndex = 0; materialIndex < materialCount; ++materialIndex )
        {
            System.IntPtr pointer     = FBXFileMesh_GetMaterialWithIndex( mFBXMesh, materialIndex ) ;
            FBXFileMaterial material = new FBXFileMaterial( pointer ) ;
            materials.Add( material ) ;
        }

        float r = FBXFileMesh_GetColorR( mFBXMesh ) ;
        float g = FBXFileMesh_GetColorG( mFBXMesh ) ;
        float b = FBXFileMesh_GetColorB( mFBXMesh ) ;
        color = new Color( r, g, b ) ;
        // Mathf.Epsilon is the smallest positive float, so this is effectively an exact test:
        // useColor is false only when r, g and b are all exactly 0.8. For example, (0.8, 0.8, 0.8)
        // gives false, and (0.8, 0.8, 0.5) gives true.
        useColor = !( ( Mathf.Abs( r - 0.8f ) < Mathf.Epsilon ) && ( Mathf.Abs( g - 0.8f ) < Mathf.Epsilon ) && ( Mathf.Abs( b - 0.8f ) < Mathf.Epsilon ) ) ;
    }

    /// <summary>
    /// This method parse UVs from current mesh.
    /// </summary>
    private void initUVs ( )
    {
        // Clearing keeps the layer list index equal to the native layer index.
        UVs.Clear( ) ;
        int layerCount = FBXFileMesh_GetUVLayerCount( mFBXMesh ) ;

        for ( int layerIndex = 0; layerIndex < layerCount; ++layerIndex )
        {
            // An inner list is added for every layer, even one with zero points, so UVs.Count
            // always equals layerCount.
            UVs.Add( new List<Vector2>( ) ) ;
            int pointsCount = FBXFileMesh_GetUVLayerIndexesCount( mFBXMesh, layerIndex ) ;

            for ( int pointIndex = 0; pointIndex < pointsCount; ++pointIndex )
            {
                // Two native calls per point: X and Y are fetched separately for the same layer
                // and index.
                UVs[ layerIndex ].Add( new Vector2( FBXFileMesh_GetUVLayerX( mFBXMesh, layerIndex, pointIndex ), FBXFileMesh_GetUVLayerY( mFBXMesh, layerIndex, pointIndex ) ) ) ;
            }
        }
    }

    /// <summary>
    /// This method parse vertices from current mesh.
    /// </summary>
    private void initVertices ( )
    {
        vertices.Clear( ) ;
        // Each vertex costs three native calls, so N vertices means 3N calls across the interop
        // boundary.
        int verticeCount = FBXFileMesh_GetVerticeCount( mFBXMesh ) ;

        for ( int verticeIndex = 0; verticeIndex < verticeCount; ++verticeIndex )
        {
            vertices.Add( new Vector3( FBXFileMesh_GetVerticeX( mFBXMesh, verticeIndex ), FBXFileMesh_GetVerticeY( mFBXMesh, verticeIndex ), FBXFileMesh_GetVerticeZ( mFBXMesh, verticeIndex ) ) ) ;
        }
    }

    /// <summary>
    /// This method parse normals from current mesh.
    /// </summary>
    private void initNormals ( )
    {
        normals.Clear( ) ;
        // Normals are read independently of vertices; nothing here checks that the two counts
        // match.
        int normalsCount = FBXFileMesh_GetNormalsCount( mFBXMesh ) ;

        for ( int normalIndex = 0; normalIndex < normalsCount; ++normalIndex )
        {
            normals.Add( new Vector3( FBXFileMesh_GetNormalX( mFBXMesh, normalIndex ), FBXFileMesh_GetNormalY( mFBXMesh, normalIndex ), FBXFileMesh_GetNormalZ( mFBXMesh, normalIndex ) ) ) ;
        }
    }

    /// <summary>
    /// This method parse positions from current mesh.
    /// </summary>
    private void initPositions ( )
    {
        positions.Clear( ) ;
        // Positions use their own native count and getters, separate from vertices, and are filled
        // the same way, with one call per component.
        int positionsCount = FBXFileMesh_GetPositionsCount( mFBXMesh ) ;

        for ( int positionIndex = 0; positionIndex < positionsCount; ++positionIndex )
        {
            positions.Add( new Vector3( FBXFileMesh_GetPositionX( mFBXMesh, positionIndex ), FBXFileMesh_GetPositionY( mFBXMesh, positionIndex ), FBXFileMesh_GetPositionZ( mFBXMesh, positionIndex ) ) ) ;
        }
    }

    public void setPublishPaths ( string fileName, string outDir )
    {
        // Only forwards the two strings to the plugin; nothing is stored on the managed side.
        FBXFileMesh_SetPublishPaths( mFBXMesh, fileName, outDir ) ;
    }

    public void publish ( ulong startIndex )
    {
        // Only managed exceptions raised by the call are caught, such as DllNotFoundException or
        // EntryPointNotFoundException when the library or entry point cannot be found. They are
        // logged to the Unity console instead of propagating to the caller.
        try {
            FBXFileMesh_Publish( mFBXMesh, startIndex ) ;
        } catch ( Exception e ) {
            Debug.LogException( e ) ;
        }
    }

    /// <summary>
    /// This method returns surface model LAYOUT SIZE in string.
    /// </summary>
    public string getSizePerVertex ( )
    {
        // Concatenating with an empty string converts the uint to its decimal text; for example,
        // 32 becomes "32".
        return string.Empty + FBXFileMesh_GetSizePerVertex( mFBXMesh ) ;
    }

    public string getInputs ( )
    {
        // Queried from the plugin on each call rather than cached, so the result reflects the
        // native state at call time.
        System.IntPtr inputsPointer = FBXFileMesh_GetInputs( mFBXMesh ) ;
        // Returns null if the plugin hands back a zero pointer.
        return System.Runtime.InteropServices.Marshal.PtrToStringAnsi( inputsPointer ) ;
    }

    public string getFormats ( )
    {
        System.IntPtr formatsPointer = FBXFileMesh_GetFormats( mFBXMesh ) ;
        // Same conversion as getInputs: ANSI text, or null when the pointer is zero.
        return System.Runtime.InteropServices.Marshal.PtrToStringAnsi( formatsPointer ) ;
    }

    public string getTransform ( )
    {
        System.IntPtr transformPointer = FBXFileMesh_GetTransform( mFBXMesh ) ;
        // Same conversion as getInputs: ANSI text, or null when the pointer is zero.
        return System.Runtime.InteropServices.Marshal.PtrToStringAnsi( transformPointer ) ;
    }

    public ulong getLastSurfaceIndex ( )
    {
        // The uint from native code converts implicitly to ulong, which matches the ulong
        // startIndex that publish accepts.
        return FBXFileMesh_GetLastSurfaceIndex( mFBXMesh ) ;
    }
    #endregion METHODS
}
