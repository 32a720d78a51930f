using UnityEngine;

[ExecuteAlways]
public class ShowWorldPosition : MonoBehaviour
{
}
