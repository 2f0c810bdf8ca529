// A small stand-in for the native plug-in FBXSDKMacOSLibrary, which can't be had: only the
// functions that the C# in src/ calls, plus FBXFileScene_load for the caller. Debian's assimp
// does the FBX reading. A C# bool is marshalled as a 4-byte int both ways.
#include <assimp/cimport.h>
#include <assimp/postprocess.h>
#include <assimp/scene.h>
#include <cstdio>
#include <fstream>
#include <map>
#include <set>
#include <sstream>
#include <string>
#include <vector>

namespace
{
    /// Every scene loaded so far; they stay loaded, so the pointers handed out stay valid.
    std::vector<const aiScene*> scenes ;

    /// Keeps a string alive for the caller.
    const char* keep ( const std::string& text )
    {
        static std::set<std::string> kept ;
        return kept.insert( text ).first->c_str( ) ;
    }

    const aiScene* sceneOfMesh ( const aiMesh* mesh )
    {
        for ( const aiScene* scene : scenes ) {
            for ( unsigned index = 0; index < scene->mNumMeshes; ++index ) {
                if ( scene->mMeshes[ index ] == mesh ) {
                    return scene ;
                }
            }
        }
        return nullptr ;
    }

    const aiScene* sceneOfNode ( const aiNode* node )
    {
        while ( node->mParent ) {
            node = node->mParent ;
        }
        for ( const aiScene* scene : scenes ) {
            if ( scene->mRootNode == node ) {
                return scene ;
            }
        }
        return nullptr ;
    }

    /// The local transform of a node: scaling, rotation (Euler XYZ, radians) and position.
    struct Transform
    {
        aiVector3D scaling, rotation, position ;
    } ;

    Transform decompose ( const aiNode* node )
    {
        Transform transform ;
        node->mTransformation.Decompose( transform.scaling, transform.rotation, transform.position ) ;
        return transform ;
    }

    double degrees ( double radians )
    {
        return radians * 180.0 / AI_MATH_PI ;
    }

    /// The indices of all faces, in order.
    const std::vector<unsigned>& faceIndices ( const aiMesh* mesh )
    {
        static std::map<const aiMesh*, std::vector<unsigned>> cache ;
        std::vector<unsigned>& indices = cache[ mesh ] ;
        if ( indices.empty( ) ) {
            for ( unsigned face = 0; face < mesh->mNumFaces; ++face ) {
                indices.insert( indices.end( ), mesh->mFaces[ face ].mIndices, mesh->mFaces[ face ].mIndices + mesh->mFaces[ face ].mNumIndices ) ;
            }
        }
        return indices ;
    }

    const aiMaterial* materialOf ( const aiMesh* mesh )
    {
        const aiScene* scene = sceneOfMesh( mesh ) ;
        return scene && mesh->mMaterialIndex < scene->mNumMaterials ? scene->mMaterials[ mesh->mMaterialIndex ] : nullptr ;
    }

    /// The diffuse colour of the mesh's material.
    aiColor4D diffuse ( const aiMesh* mesh )
    {
        aiColor4D color ;
        if ( const aiMaterial* material = materialOf( mesh ) ) {
            aiGetMaterialColor( material, AI_MATKEY_COLOR_DIFFUSE, &color ) ;
        }
        return color ;
    }

    /// The text of a node's subtree: its name after index tabs, then each child at index + 1.
    std::string hierarchy ( const aiNode* node, int index )
    {
        std::string text ;
        for ( int tab = 0; tab < index; ++tab ) {
            text += '\t' ;
        }
        text += std::string( node->mName.C_Str( ) ) + "\n" ;
        for ( unsigned child = 0; child < node->mNumChildren; ++child ) {
            text += hierarchy( node->mChildren[ child ], index + 1 ) ;
        }
        return text ;
    }

    /// The 16 numbers of a matrix, row by row, separated by spaces.
    const char* matrixText ( const aiMatrix4x4& matrix )
    {
        std::ostringstream text ;
        for ( int element = 0; element < 16; ++element ) {
            text << ( element ? " " : "" ) << matrix[ element / 4 ][ element % 4 ] ;
        }
        return keep( text.str( ) ) ;
    }

    const aiNode* nodeOfMesh ( const aiScene* scene, const aiNode* node, const aiMesh* mesh )
    {
        for ( unsigned index = 0; index < node->mNumMeshes; ++index ) {
            if ( scene->mMeshes[ node->mMeshes[ index ] ] == mesh ) {
                return node ;
            }
        }
        for ( unsigned child = 0; child < node->mNumChildren; ++child ) {
            if ( const aiNode* found = nodeOfMesh( scene, node->mChildren[ child ], mesh ) ) {
                return found ;
            }
        }
        return nullptr ;
    }

    /// Where a mesh is published, and the start index of the next mesh after it.
    struct Publishing
    {
        std::string fileName, outDir ;
        unsigned lastSurfaceIndex = 0 ;
    } ;

    std::map<const aiMesh*, Publishing> publishing ;

    const aiVector3D& positionAt ( const aiMesh* mesh, int index )
    {
        return mesh->mVertices[ faceIndices( mesh )[ index ] ] ;
    }
}

extern "C"
{
    // scene
    const aiScene* FBXFileScene_load ( const char* fileName )
    {
        const aiScene* scene = aiImportFile( fileName, aiProcess_Triangulate ) ;
        if ( !scene ) {
            std::fprintf( stderr, "%s\n", aiGetErrorString( ) ) ;
            return nullptr ;
        }
        scenes.push_back( scene ) ;
        return scene ;
    }

    const aiNode* FBXFileScene_getRootNode ( const aiScene* scene ) { return scene ? scene->mRootNode : nullptr ; }

    unsigned FBXFileScene_getMeshCount ( const aiScene* scene ) { return scene->mNumMeshes ; }

    const aiMesh* FBXFileScene_getMeshForIndex ( const aiScene* scene, unsigned index ) { return scene->mMeshes[ index ] ; }

    // node
    int FBXFileNode_GetChildCountRecursive ( const aiNode* node, int isRecursive )
    {
        int count = node->mNumChildren ;
        for ( unsigned child = 0; isRecursive && child < node->mNumChildren; ++child ) {
            count += FBXFileNode_GetChildCountRecursive( node->mChildren[ child ], isRecursive ) ;
        }
        return count ;
    }

    const aiNode* FBXFileNode_GetChild ( const aiNode* node, int index ) { return node->mChildren[ index ] ; }

    const char* FBXFileNode_GetName ( const aiNode* node ) { return node->mName.C_Str( ) ; }

    double FBXFileNode_GetPositionX ( const aiNode* node ) { return decompose( node ).position.x ; }
    double FBXFileNode_GetPositionY ( const aiNode* node ) { return decompose( node ).position.y ; }
    double FBXFileNode_GetPositionZ ( const aiNode* node ) { return decompose( node ).position.z ; }

    double FBXFileNode_GetRotationX ( const aiNode* node ) { return degrees( decompose( node ).rotation.x ) ; }
    double FBXFileNode_GetRotationY ( const aiNode* node ) { return degrees( decompose( node ).rotation.y ) ; }
    double FBXFileNode_GetRotationZ ( const aiNode* node ) { return degrees( decompose( node ).rotation.z ) ; }

    double FBXFileNode_GetScaleX ( const aiNode* node ) { return decompose( node ).scaling.x ; }
    double FBXFileNode_GetScaleY ( const aiNode* node ) { return decompose( node ).scaling.y ; }
    double FBXFileNode_GetScaleZ ( const aiNode* node ) { return decompose( node ).scaling.z ; }

    /// Mesh (4) for a node with a mesh; Unknown (0) for the root, which has no attribute in FBX; else Null (1).
    int FBXFileNode_GetNodeType ( const aiNode* node ) { return node->mNumMeshes ? 4 : node->mParent ? 1 : 0 ; }

    const aiMesh* FBXFileNode_GetFileMesh ( const aiNode* node )
    {
        const aiScene* scene = sceneOfNode( node ) ;
        return scene && node->mNumMeshes ? scene->mMeshes[ node->mMeshes[ 0 ] ] : nullptr ;
    }

    const char* FBXFileNode_GetIerarchy ( const aiNode* node, int index ) { return keep( hierarchy( node, index ) ) ; }

    void FBXFileNode_PrintIerarchy ( const aiNode* node )
    {
        std::fputs( hierarchy( node, 0 ).c_str( ), stdout ) ;
        std::fflush( stdout ) ;
    }

    const char* FBXFileNode_GetNodeTransform ( const aiNode* node ) { return matrixText( node->mTransformation ) ; }

    // mesh
    const char* FBXFileMesh_GetName ( const aiMesh* mesh ) { return mesh->mName.C_Str( ) ; }

    int FBXFileMesh_GetPolygonsSize ( const aiMesh* mesh ) { return mesh->mNumFaces ; }

    /// Counter-clockwise when the first face turns the same way as the normal of its first vertex.
    int FBXFileMesh_GetIsCCW ( const aiMesh* mesh )
    {
        if ( !mesh->HasNormals( ) || mesh->mNumFaces == 0 || mesh->mFaces[ 0 ].mNumIndices < 3 ) {
            return 0 ;
        }
        const unsigned* index = mesh->mFaces[ 0 ].mIndices ;
        const aiVector3D* vertex = mesh->mVertices ;
        aiVector3D faceNormal = ( vertex[ index[ 1 ] ] - vertex[ index[ 0 ] ] ) ^ ( vertex[ index[ 2 ] ] - vertex[ index[ 0 ] ] ) ;
        return faceNormal * mesh->mNormals[ index[ 0 ] ] > 0 ;
    }

    int FBXFileMesh_GetControlPointCount ( const aiMesh* mesh ) { return mesh->mNumVertices ; }

    const aiVector3D* FBXFileMesh_GetControlPointWithIndex ( const aiMesh* mesh, int index ) { return &mesh->mVertices[ index ] ; }

    int FBXFileMesh_GetIndicesCount ( const aiMesh* mesh ) { return faceIndices( mesh ).size( ) ; }

    unsigned FBXFileMesh_GetIndiceWithIndex ( const aiMesh* mesh, int index ) { return faceIndices( mesh )[ index ] ; }

    int FBXFileMesh_GetVerticeCount ( const aiMesh* mesh ) { return mesh->mNumVertices ; }
    float FBXFileMesh_GetVerticeX ( const aiMesh* mesh, int index ) { return mesh->mVertices[ index ].x ; }
    float FBXFileMesh_GetVerticeY ( const aiMesh* mesh, int index ) { return mesh->mVertices[ index ].y ; }
    float FBXFileMesh_GetVerticeZ ( const aiMesh* mesh, int index ) { return mesh->mVertices[ index ].z ; }

    int FBXFileMesh_GetNormalsCount ( const aiMesh* mesh ) { return mesh->HasNormals( ) ? mesh->mNumVertices : 0 ; }
    float FBXFileMesh_GetNormalX ( const aiMesh* mesh, int index ) { return mesh->mNormals[ index ].x ; }
    float FBXFileMesh_GetNormalY ( const aiMesh* mesh, int index ) { return mesh->mNormals[ index ].y ; }
    float FBXFileMesh_GetNormalZ ( const aiMesh* mesh, int index ) { return mesh->mNormals[ index ].z ; }

    int FBXFileMesh_GetUVLayerCount ( const aiMesh* mesh ) { return mesh->GetNumUVChannels( ) ; }
    int FBXFileMesh_GetUVLayerIndexesCount ( const aiMesh* mesh, int layer ) { return mesh->HasTextureCoords( layer ) ? mesh->mNumVertices : 0 ; }
    float FBXFileMesh_GetUVLayerX ( const aiMesh* mesh, int layer, int index ) { return mesh->mTextureCoords[ layer ][ index ].x ; }
    float FBXFileMesh_GetUVLayerY ( const aiMesh* mesh, int layer, int index ) { return mesh->mTextureCoords[ layer ][ index ].y ; }

    /// The position at each face index, in order.
    int FBXFileMesh_GetPositionsCount ( const aiMesh* mesh ) { return faceIndices( mesh ).size( ) ; }
    float FBXFileMesh_GetPositionX ( const aiMesh* mesh, int index ) { return positionAt( mesh, index ).x ; }
    float FBXFileMesh_GetPositionY ( const aiMesh* mesh, int index ) { return positionAt( mesh, index ).y ; }
    float FBXFileMesh_GetPositionZ ( const aiMesh* mesh, int index ) { return positionAt( mesh, index ).z ; }

    /// The mesh's own material, the only one.
    const aiMaterial* FBXFileMesh_GetMaterialWithIndex ( const aiMesh* mesh, int index ) { return materialOf( mesh ) ; }

    int FBXFileMesh_GetMaterialsCount ( const aiMesh* mesh ) { return materialOf( mesh ) ? 1 : 0 ; }

    float FBXFileMesh_GetColorR ( const aiMesh* mesh ) { return diffuse( mesh ).r ; }
    float FBXFileMesh_GetColorG ( const aiMesh* mesh ) { return diffuse( mesh ).g ; }
    float FBXFileMesh_GetColorB ( const aiMesh* mesh ) { return diffuse( mesh ).b ; }

    // publishing: each vertex as its position, then its normal and its first UV when the mesh has
    // them, all floats; then each face index plus the start index, as a 32-bit unsigned integer
    void FBXFileMesh_SetPublishPaths ( const aiMesh* mesh, const char* fileName, const char* outDir )
    {
        publishing[ mesh ].fileName = fileName ;
        publishing[ mesh ].outDir = outDir ;
    }

    void FBXFileMesh_Publish ( const aiMesh* mesh, unsigned long long startIndex )
    {
        Publishing& paths = publishing[ mesh ] ;
        std::ofstream file( paths.outDir + "/" + paths.fileName, std::ios::binary ) ;
        for ( unsigned vertex = 0; vertex < mesh->mNumVertices; ++vertex ) {
            file.write( ( const char* )&mesh->mVertices[ vertex ], 3 * sizeof( float ) ) ;
            if ( mesh->HasNormals( ) ) {
                file.write( ( const char* )&mesh->mNormals[ vertex ], 3 * sizeof( float ) ) ;
            }
            if ( mesh->HasTextureCoords( 0 ) ) {
                file.write( ( const char* )&mesh->mTextureCoords[ 0 ][ vertex ], 2 * sizeof( float ) ) ;
            }
        }
        for ( unsigned index : faceIndices( mesh ) ) {
            uint32_t surfaceIndex = index + startIndex ;
            file.write( ( const char* )&surfaceIndex, sizeof( surfaceIndex ) ) ;
        }
        paths.lastSurfaceIndex = startIndex + mesh->mNumVertices ;
    }

    unsigned FBXFileMesh_GetLastSurfaceIndex ( const aiMesh* mesh ) { return publishing[ mesh ].lastSurfaceIndex ; }

    unsigned FBXFileMesh_GetSizePerVertex ( const aiMesh* mesh ) { return 12 + ( mesh->HasNormals( ) ? 12 : 0 ) + ( mesh->HasTextureCoords( 0 ) ? 8 : 0 ) ; }

    const char* FBXFileMesh_GetInputs ( const aiMesh* mesh ) { return keep( std::string( "position" ) + ( mesh->HasNormals( ) ? " normal" : "" ) + ( mesh->HasTextureCoords( 0 ) ? " uv" : "" ) ) ; }

    const char* FBXFileMesh_GetFormats ( const aiMesh* mesh ) { return keep( std::string( "float3" ) + ( mesh->HasNormals( ) ? " float3" : "" ) + ( mesh->HasTextureCoords( 0 ) ? " float2" : "" ) ) ; }

    /// The global transform of the node that holds the mesh.
    const char* FBXFileMesh_GetTransform ( const aiMesh* mesh )
    {
        aiMatrix4x4 global ;
        const aiScene* scene = sceneOfMesh( mesh ) ;
        for ( const aiNode* node = nodeOfMesh( scene, scene->mRootNode, mesh ); node; node = node->mParent ) {
            global = node->mTransformation * global ;
        }
        return matrixText( global ) ;
    }

    // control point and material
    double FBXFileControlPoint_GetPositionX ( const aiVector3D* point ) { return point->x ; }
    double FBXFileControlPoint_GetPositionY ( const aiVector3D* point ) { return point->y ; }
    double FBXFileControlPoint_GetPositionZ ( const aiVector3D* point ) { return point->z ; }

    const char* FBXFileMaterial_GetName ( const aiMaterial* material )
    {
        aiString name ;
        aiGetMaterialString( material, AI_MATKEY_NAME, &name ) ;
        return keep( name.C_Str( ) ) ;
    }

    const char* FBXFileMaterial_GetTextureFileName ( const aiMaterial* material )
    {
        aiString path ;
        aiGetMaterialTexture( material, aiTextureType_DIFFUSE, 0, &path ) ;
        return keep( path.C_Str( ) ) ;
    }
}
