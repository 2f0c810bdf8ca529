using System        ;
using System.Collections.Generic ;
using System.Runtime.InteropServices ;
using UnityEngine   ;
using AOT ;

/// <summary>
/// This class represent FBX node which describe objects and object transformation.
/// </summary>
public class FBXFileNode
{
    #region EXTERN_METHODS
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileNode_GetChildCountRecursive ( System.IntPtr node, bool isRecursive ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileNode_GetChild ( System.IntPtr node, int nodeIndex ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileNode_FindNodeRecursive ( System.IntPtr node, string nodeName, bool recursive ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern void FBXFileNode_PrintIerarchy ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileNode_GetIerarchy ( System.IntPtr node, int nodeIndex ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileNode_GetName ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetPositionX ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetPositionY ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetPositionZ ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetRotationX ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetRotationY ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetRotationZ ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetScaleX ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetScaleY ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileNode_GetScaleZ ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern int FBXFileNode_GetNodeType ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileNode_GetFileMesh ( System.IntPtr node ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileNode_GetNodeTransform ( System.IntPtr node ) ;
    #endregion EXTERN_METHODS

    #region VARIABLES
    /// <summary>
    /// The FBX node pointer.
    /// </summary>
    private IntPtr mNode = IntPtr.Zero ;

    private FBXFileNode mParentNode ;

    /// <summary>
    /// Current node type.
    /// </summary>
    private FBXNodeType mCurrentType ;

    /// <summary>
    /// This parameter is used to know do we use color inside node.
    /// </summary>
    public bool useColor = false ;

    /// <summary>
    /// This parameter store node name.
    /// </summary>
    public string nodeName ;

    /// <summary>
    /// This is node scene.
    /// </summary>
    private FBXFileScene mScene ;

    /// <summary>
    /// This is node mesh.
    /// </summary>
    private FBXFileMesh mMesh ;

    /// <summary>
    /// This is node mesh ptr.
    /// </summary>
    private IntPtr mMeshPtr = IntPtr.Zero ;

    public Quaternion rotQuat ;
    #endregion VARIABLES

    #region COLLECTIONS
    public List<FBXFileNode> nodeList = new List<FBXFileNode>( ) ;
    #endregion COLLECTIONS

    #region METHODS
    /// <summary>
    /// The FBXFileNode constructor.
    /// </summary>
    /// <param name="node">IntPtr describes node pointer in memory.</param>
    public FBXFileNode ( System.IntPtr node, FBXFileNode parentNode, FBXFileScene scene )
    {
        mScene      = scene ;
        mNode       = node ;
        mParentNode = parentNode ;
        processNode( ) ;
    }

    public FBXNodeType currentType
    {
        get
        {
            return mCurrentType ;
        }
    }

    public FBXFileMesh mesh
    {
        get
        {
            // The mesh is looked up lazily because the scene builds its mesh list only after the
            // root node tree; a lookup during node construction would find no meshes.
            if ( mMesh == null ) {
                if ( mMeshPtr == IntPtr.Zero ) {
                    mMeshPtr = FBXFileNode_GetFileMesh( mNode ) ;
                }

                // If no scene mesh has this pointer, mMesh stays null and the lookup repeats on
                // the next access.
                mMesh = mScene.meshForPtr( mMeshPtr ) ;
            }

            return mMesh ;
        }
    }

    public Vector3 position = Vector3.zero ;

    public Vector3 rotation = Vector3.zero ;

    public Vector3 scale = Vector3.one ;

    public Matrix4x4 matrix = Matrix4x4.zero ;

    public FBXFileNode parentNode
    {
        get {
            return mParentNode ;
        }
    }

    /// <summary>
    /// This method prints current node ierarchy to platform problem. It is usefull function,
    /// if you have bug somewhere in your fbx file and you want to know when it happens
    /// (link error or something).
    /// </summary>
    public void printPlatformIerarchy ( )
    {
        FBXFileNode_PrintIerarchy( mNode ) ;
    }

    /// <summary>
    /// This method prints current node ierarchy to Unity log.
    /// </summary>
    /// <param name="index">Current node index in platform ierarchy.</param>
    public void printLibraryIerarchy ( int index )
    {
        string space = string.Empty ;

        for ( int spaceIndex = 0; spaceIndex < index; ++spaceIndex )
        {
            // One tab per depth level, so a node at depth 2 is printed after two tabs.
            space += "\t" ;
        }

        space += nodeName ;
        Debug.Log( space ) ;

        foreach ( FBXFileNode node in nodeList )
        {
            node.printLibraryIerarchy( index + 1 ) ;
        }
    }

    /// <summary>
    /// This method prints node ierarchy to string(it is usefull function if you want
    /// to fix some problems in code.
    /// </summary>
    /// <param name="index">Current node index in platform ierarchy.</param>
    /// <returns>String with current node ierarchy.</returns>
    public string getPlatformIerarchy ( int index )
    {
        IntPtr pntr = FBXFileNode_GetIerarchy( mNode, index ) ;

        return Marshal.PtrToStringAnsi( pntr ) ;
    }

    /// <summary>
    /// This method get current node ierarchy in string.
    /// </summary>
    /// <param name="index">Current node index in platform ierarchy.</param>
    /// <returns>String with current node ierarchy.</returns>
    public string getLibraryIerarchy ( int index )
    {
        string space = string.Empty ;

        for ( int spaceIndex = 0; spaceIndex < index; ++spaceIndex )
        {
            space += "\t" ;
        }

        space += nodeName ;
        space += "\n" ;

        foreach ( FBXFileNode node in nodeList )
        {
            // Strings are joined by repeated concatenation, so the cost grows with the size and
            // depth of the tree.
            space += node.getLibraryIerarchy( index + 1 ) ;
        }

        return space ;
    }

    /// <summary>
    /// This method initialize current node and all children nodes.
    /// </summary>
    private void processNode ( )
    {
        initProperites( ) ;

        // False asks only for direct children; deeper levels are reached through the recursive
        // constructor of each child.
        int nodeCount = FBXFileNode_GetChildCountRecursive( mNode, false ) ;

        for ( int nodeIndex = 0; nodeIndex < nodeCount; ++nodeIndex )
        {
            IntPtr pntr = FBXFileNode_GetChild( mNode, nodeIndex ) ;

            // Null child pointers are skipped, so nodeList may be shorter than the native child
            // count.
            if ( pntr != IntPtr.Zero ) {
                // Children are built depth first inside the constructor, so the whole subtree
                // exists once the root node constructor returns.
                FBXFileNode node = new FBXFileNode( pntr, this, mScene ) ;
                nodeList.Add( node ) ;
            }
        }
    }

    /// <summary>
    /// This method initialize all propertes for current node.
    /// </summary>
    private void initProperites ( )
    {
        initName( ) ;
        initPosition( ) ;
        initRotation( ) ;
        initScale( ) ;

        // Rotation values are used as Euler degrees in Unity's rotation order.
        rotQuat = Quaternion.Euler( rotation ) ;

        matrix = Matrix4x4.identity ;
        // SetTRS overwrites every element, so the identity assignment before it has no effect on
        // the result.
        matrix.SetTRS( position, rotQuat, scale ) ;

        // The type is read after the transform, and the mesh pointer is cached last for the lazy
        // mesh property.
        initType( ) ;

        mMeshPtr = FBXFileNode_GetFileMesh( mNode ) ;
    }

    /// <summary>
    /// This method initialize node name.
    /// </summary>
    private void initName ( )
    {
        IntPtr pointer = FBXFileNode_GetName( mNode ) ;
        nodeName = Marshal.PtrToStringAnsi( pointer ) ;
    }

    /// <summary>
    /// This method initialize node position.
    /// </summary>
    private void initPosition ( )
    {
        position.x = ( float )FBXFileNode_GetPositionX( mNode ) ;
        position.y = ( float )FBXFileNode_GetPositionY( mNode ) ;
        position.z = ( float )FBXFileNode_GetPositionZ( mNode ) ;
    }

    /// <summary>
    /// This method initialize node rotation.
    /// </summary>
    private void initRotation ( )
    {
        rotation.x = ( float )FBXFileNode_GetRotationX( mNode ) ;
        rotation.y = ( float )FBXFileNode_GetRotationY( mNode ) ;
        rotation.z = ( float )FBXFileNode_GetRotationZ( mNode ) ;
    }

    /// <summary>
    /// This method initialize node scale.
    /// </summary>
    private void initScale ( )
    {
        scale.x = ( float )FBXFileNode_GetScaleX( mNode ) ;
        scale.y = ( float )FBXFileNode_GetScaleY( mNode ) ;
        scale.z = ( float )FBXFileNode_GetScaleZ( mNode ) ;
    }

    /// <summary>
    /// This method initialize node type.
    /// </summary>
    private void initType ( )
    {
        mCurrentType = ( FBXNodeType )FBXFileNode_GetNodeType( mNode ) ;
        // Unknown is folded into Null so callers only need to handle Null for nodes without a
        // recognised type.
        if ( mCurrentType == FBXNodeType.Unknown ) {
            mCurrentType = FBXNodeType.Null ;
        }
    }

    public string getTransformTag ( )
    {
        IntPtr transformPointer = FBXFileNode_GetNodeTransform( mNode ) ;

        return Marshal.PtrToStringAnsi( transformPointer ) ;
    }
    #endregion METHODS
}
