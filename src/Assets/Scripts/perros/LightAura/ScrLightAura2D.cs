using UnityEngine;

public class ScrLightAura2D : MonoBehaviour
{
    [SerializeField] private GameObject[] shadowcastObjects;
    [SerializeField] private float angleOffset = 0.1f;
    [SerializeField] private float lightRadius = 10;
    [SerializeField] [Range (1, 200)] private int segments = 200;
    [SerializeField] private float xRadius = 5;
    private Vector2 _kingPos;
    private LayerMask _mask;
    [SerializeField] private GameObject _rays;
    private Mesh _mesh;

    private void Start()
    {
        _kingPos = KingVariables._Character.transform.position;
        _mask = LayerMask.GetMask("Platforms");
        // Adds a MeshFilter on every Start, then points it at a fresh mesh.
        _rays.AddComponent<MeshFilter>();
        _mesh = new Mesh { name = "newRayMesh" };
        _rays.GetComponent<MeshFilter>().mesh = _mesh;
    }
    
    void Update() // controla los ray
    {
        _kingPos = KingVariables._Character.transform.position;
        for (int i = 0; i < shadowcastObjects.Length; i++)
        {
            Vector2[] vertices = shadowcastObjects[i].GetComponent<SpriteRenderer>().sprite.vertices; // vertices del sprite
            // Dibujamos los rays
            for (int j = 0; j < vertices.Length; j++)
            {
                // Sprite vertices are in local space. Convert to world, then make them relative to
                // the king.
                Vector2 vertextPos = (Vector2)shadowcastObjects[i].transform.TransformPoint(vertices[j]) - _kingPos;
                
                // Trigonometry
                // if can't reach a vertex (bc radius it doesnt touch the vertice) do nothing, else dibuja la ray al vertice /extremo/esquina
                if (vertextPos.magnitude <= lightRadius)
                {
                    // Ray directions a cada vertice o extremo y un poco de offfset
                    Vector2 dirVertexPos = Quaternion.AngleAxis(angleOffset, Vector3.forward) * vertextPos;
                    // Rotates ±angleOffset degrees so each ray passes just beside the corner
                    // instead of hitting it exactly.
                    Vector2 dirVertexNeg = Quaternion.AngleAxis(-angleOffset, Vector3.forward) * vertextPos;
                    RaycastHit2D ray1 = Physics2D.Raycast(_kingPos, dirVertexPos, lightRadius, _mask);
                    RaycastHit2D ray2 = Physics2D.Raycast(_kingPos, dirVertexNeg, lightRadius, _mask);

                    // No hit: draw the full radius, else draw a line to the hit point
                    if (ray1.collider == null)
                    {
                        Debug.DrawLine(_kingPos, dirVertexPos.normalized* lightRadius + _kingPos, Color.green);
                    }
                    else
                    {
                        Debug.DrawLine(_kingPos, ray1.point, Color.green);
                    }
                    
                    // No hit: draw the full radius, else draw a line to the hit point
                    if (ray2.collider == null)
                    {
                        Debug.DrawLine(_kingPos, dirVertexNeg.normalized* lightRadius+ _kingPos, Color.red);
                    }
                    else
                    {
                        Debug.DrawLine(_kingPos, ray2.point, Color.red);
                    }
                    
                }
            }
        }
        //Dibuja el radio
        DrawCircle();
    }

    // use Trigonometry
    void DrawCircle()
    {
        float x, y;
        // Points start at 20° and go clockwise from +Y, since x uses sin and y uses cos. The step
        // is 360 / segments, for example 1.8° with 200 segments.
        float angle = 20f;
        
        // Calculate the vertices
        Vector3[] vertices = new Vector3[segments + 1];
        // Vertices 0 to segments-1 lie on the rim. The extra last slot is the centre.
        for (int i = 0; i < segments; i++)
        {
            x = Mathf.Sin(Mathf.Deg2Rad * angle) * lightRadius;
            y = Mathf.Cos(Mathf.Deg2Rad * angle) * lightRadius;
            vertices[i] = new Vector3(x, y, 0);
            angle += (360.0f / (float)segments);
        }

        // A ultima vertice le da el valor de 0
        vertices[vertices.Length - 1] = Vector3.zero;
        // Put vertices on mesh.
        _mesh.vertices = vertices;
        
        // Calculate the triangles.
        int[] triangles = new int[(vertices.Length - 1) *3];
        int triangleIndex = 0;
        // Fan of triangles (centre, i, i+1). The modulo makes the last triangle close back to
        // vertex 0.
        for (int i = 0; i < vertices.Length - 1; i++)
        {
            print(triangles[triangleIndex] = vertices.Length - 1);
            print(triangles[triangleIndex+1] = i);
            print(triangles[triangleIndex+2] = (i + 1) % (vertices.Length - 1)); // 0 == 20,0,1  // 1 == 20,1,2 // 2 == 20,2,3
            triangleIndex += 3;
        }

        // Set after the vertices, so the indices refer to the new vertex count.
        _mesh.triangles = triangles;
        // Vertices are in _rays' local space, so the circle is centred on its origin, not on
        // _kingPos.
        _rays.GetComponent<MeshFilter>().mesh = _mesh;


        // Debug lines to see all the vertices on mesh.
        for (int i = 0; i < _mesh.vertexCount; i++)
        {
            Debug.DrawLine(_mesh.vertices[i], Vector3.right*.1f);
        }
    }
}
