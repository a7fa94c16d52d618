using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Has no fields. Start and Update do nothing.
/// </summary>
public class WheelOfFortuneConfig : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
