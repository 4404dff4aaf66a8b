using UnityEngine;

public class Player : MonoBehaviour
{
    void Start()
    {
        var go = new GameObject();
        go.AddComponent("Rigidbody");
#if HEAVY
        rigidbody.mass = 10;
#else
        rigidbody.mass = 1;
#endif
        go.rigidbody.mass = go.name.Length;
    }
}
