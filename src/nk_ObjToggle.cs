/*
 * Keeps one of two objects active. With on set, the first element is shown and the second hidden;
 * otherwise it is the reverse. Awake applies this at load, and OnValidate reapplies it when the
 * flag is edited in the inspector.
 */
using UnityEngine;

public class nk_ObjToggle : MonoBehaviour
{
    public bool on;
    public GameObject[] targetObj = new GameObject[2];

    void Awake()
    {
        if (on)
        {
            targetObj[0].SetActive(true);
            targetObj[1].SetActive(false);
        }
        else
        {
            targetObj[0].SetActive(false);
            targetObj[1].SetActive(true);
        }
    }

    void OnValidate()
    {
        if (on)
            Toggle_On();
        else
            Toggle_Off();
    }

    public void Toggle_On()
    {
        targetObj[0].SetActive(true);
        targetObj[1].SetActive(false);
    }

    public void Toggle_Off()
    {
        targetObj[0].SetActive(false);
        targetObj[1].SetActive(true);
    }
}
