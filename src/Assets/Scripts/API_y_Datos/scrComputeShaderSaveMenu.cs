/*
 * Moves a set of sprite objects on the GPU every frame. Start records each object's starting local
 * position, starting rotation, sprite size and a random seed into a struct array. Each Update
 * uploads that array to a compute shader along with the tuning values and the current time,
 * dispatches kernel 0, and reads the array back. It then applies the returned position and
 * rotation to the matching transforms. Start must run before the first Update, because the array
 * is built there.
 */
using UnityEngine;
using System.Collections.Generic;

public class scrComputeShaderSaveMenu : MonoBehaviour
{
    public ComputeShader computeShader;
    [SerializeField] private List<GameObject> objectsVis;
    private List<GameObject> objects;
    public float yIntensity;
    public float ySpeed;
    public float rotIntensity;
    public float rotSpeed;

    public struct Object
    {
        public Vector3 position;
        public Vector3 startPos;
        public Vector3 rotation;
        public Vector3 startRot;
        public Vector2 size;
        public float randomSeed;
    }
    Object[] data;

    void Start()
    {
        // Both fields refer to the same list, so the list index and the data index always line up.
        objects = objectsVis;
        data = new Object[objectsVis.Count];
        for (int i = 0; i < objects.Count; i++)
        {
            Object o = new Object();
            Vector3 size = objects[i].GetComponent<SpriteRenderer>().bounds.size;
            o.size = new Vector2(size.x, size.y);
            o.startPos = new Vector3(objects[i].transform.localPosition.x, objects[i].transform.localPosition.y, (objects[i].transform.localPosition.z));
            o.startRot = objects[i].transform.localRotation.eulerAngles;
            o.randomSeed = Random.Range(0f, 10f);
            data[i] = o;
        }
    }

    void Update()
    {
        ComputeMovingFunction();
    }

    void ComputeMovingFunction()
    {
        int vector3Size = 3 * 4;
        int vector2Size = 2 * 4;
        int floatSize = 4;
        // Bytes per element, in field order: four Vector3 at 12 each, one Vector2 at 8 and one
        // float at 4, so 48 + 8 + 4 = 60; this must match the struct layout, or elements are
        // misread.
        int stride = vector3Size * 4 + vector2Size * 1 + floatSize * 1;

        ComputeBuffer buffer = new ComputeBuffer(data.Length, stride);
        buffer.SetData(data);
        computeShader.SetBuffer(0, "objects", buffer);
        computeShader.SetFloat("resolution", data.Length);
        computeShader.SetFloat("yIntensity", yIntensity);
        computeShader.SetFloat("ySpeed", ySpeed);
        computeShader.SetFloat("rotIntensity", rotIntensity);
        computeShader.SetFloat("rotSpeed", rotSpeed);
        computeShader.SetFloat("time", Time.time);
        // Group counts round up on each axis; for example, 10 objects give (10 + 7) / 8 = 2 groups
        // in x and 2 in y.
        computeShader.Dispatch(0, (data.Length + 7) / 8, (data.Length + 7) / 8, 1);
        buffer.GetData(data);

        for (int j = 0; j < objects.Count; j++)
        {
            GameObject _object = objects[j];
            Object o = data[j];

            _object.transform.localPosition = o.position;
            _object.transform.localRotation = Quaternion.Euler(o.rotation);
        }
        buffer.Dispose();
    }
}
