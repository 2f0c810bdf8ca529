using System ;
using System.Runtime.InteropServices ;
using UnityEngine ;
using System.Collections.Generic ;

using AOT ;

/// <summary>
/// This class represent FBX scene which parse all FBX data and keep it with himself.
/// </summary>
public class FBXFileScene
{
    #region EXTERN_METHODS
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileScene_getRootNode ( System.IntPtr scene ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern uint FBXFileScene_getMeshCount ( System.IntPtr scene ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileScene_getMeshForIndex ( System.IntPtr scene, uint index ) ;
    #endregion EXTERN_METHODS

    #region VARIABLES
    /// <summary>
    /// The FBX scene pointer.
    /// </summary>
    private IntPtr mScenePtr ;

    /// <summary>
    /// This is current FBXScene root node.
    /// </summary>
    private FBXFileNode mRootNode ;
    #endregion VARIABLES

    /// <summary>
    /// This is collection of FBXFileMeshes.
    /// </summary>
    private List<FBXFileMesh> mMeshList = new List<FBXFileMesh>( ) ;

    #region METHODS
    /// <summary>
    /// This is constructor.
    /// </summary>
    /// <param name="scenePtr">Varible describes pointer to scene.</param>
    public FBXFileScene ( System.IntPtr scenePtr )
    {
        mScenePtr = scenePtr ;
        processScene( ) ;
    }

    /// <summary>
    /// This property returns root node for scene.
    /// </summary>
    public FBXFileNode rootNode
    {
        get {
            return mRootNode ;
        }
    }

    public FBXFileMesh meshForPtr ( System.IntPtr pointer )
    {
        FBXFileMesh foundMesh = null ;

        foreach ( FBXFileMesh mesh in mMeshList )
        {
            if ( mesh.isEqualMeshPointer( pointer ) ) {
                foundMesh = mesh ;
                // The first mesh with a matching pointer wins; null means no scene mesh has that
                // pointer.
                break ;
            }
        }
        return foundMesh ;
    }

    /// <summary>
    /// This method initialize current scene.
    /// </summary>
    private void processScene ( )
    {
        IntPtr rootNodePntr = FBXFileScene_getRootNode( mScenePtr ) ;
        // With no root node the scene keeps a null root and an empty mesh list.
        if ( rootNodePntr == IntPtr.Zero ) {
            Debug.LogError( "Root node is null" ) ;
            return ;
        }
        // The node tree is built before the meshes, so node mesh lookups only work after this
        // constructor returns.
        mRootNode = new FBXFileNode( rootNodePntr, null, this ) ;

        uint meshCount = FBXFileScene_getMeshCount( mScenePtr ) ;

        for ( uint meshIndex = 0; meshIndex < meshCount; ++meshIndex )
        {
            IntPtr meshPntr = FBXFileScene_getMeshForIndex( mScenePtr, meshIndex ) ;
            // Null mesh pointers are skipped, so the list may be shorter than meshCount.
            if ( meshPntr != IntPtr.Zero ) {
                FBXFileMesh mesh = new FBXFileMesh( meshPntr ) ;
                mMeshList.Add( mesh ) ;
            }
        }
    }
    #endregion METHODS
}
