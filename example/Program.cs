using System ;
using System.Runtime.InteropServices ;
using UnityEngine ;

/// <summary>
/// This example does the caller's part: it loads an FBX file through the native plug-in, hands the
/// scene to FBXFileScene and prints its nodes and their meshes.
/// </summary>
public static class Example
{
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileScene_load ( string fileName ) ;

    public static int Main ( string[ ] args )
    {
        if ( args.Length < 1 ) {
            Console.Error.WriteLine( "usage: dotnet run --project example -- FILE.fbx" ) ;
            return 1 ;
        }

        FBXFileScene scene = new FBXFileScene( FBXFileScene_load( args[ 0 ] ) ) ;
        if ( scene.rootNode == null ) {
            return 1 ;
        }

        printNode( scene.rootNode ) ;
        return 0 ;
    }

    private static void printNode ( FBXFileNode node )
    {
        FBXFileMesh mesh = node.mesh ;
        Console.WriteLine( "node " + node.nodeName + ": type " + node.currentType + ", position " + text( node.position ) + ", rotation " + text( node.rotation ) + ", scale " + text( node.scale ) + ", mesh " + ( mesh == null ? "none" : mesh.meshName ) ) ;

        if ( mesh != null ) {
            Console.WriteLine( "  mesh " + mesh.meshName + ": polygons " + mesh.polygonSize + ", isCCW " + mesh.isCCW + ", control points " + mesh.controlPoints.Count + ", indices " + mesh.indices.Count + ", vertices " + mesh.vertices.Count + ", normals " + mesh.normals.Count + ", UV layers " + mesh.UVs.Count + ", positions " + mesh.positions.Count ) ;
            foreach ( FBXFileMaterial material in mesh.materials )
            {
                Console.WriteLine( "  material " + material.materialName + ", texture '" + material.textureFileName + "'" ) ;
            }
            Console.WriteLine( "  color (" + mesh.color.r + ", " + mesh.color.g + ", " + mesh.color.b + "), useColor " + mesh.useColor ) ;
        }

        foreach ( FBXFileNode child in node.nodeList )
        {
            printNode( child ) ;
        }
    }

    private static string text ( Vector3 vector )
    {
        return "(" + vector.x + ", " + vector.y + ", " + vector.z + ")" ;
    }
}
