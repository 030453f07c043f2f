/*
 * Stores the current UI selection on enable and, on Android TV, selects this object, then fires
 * any Animator's "Highlighted" trigger; disabling restores the previous selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class autoSelect : MonoBehaviour
{
    private GameObject previousSelected;

    void OnEnable()
    {
        previousSelected = EventSystem.current.currentSelectedGameObject;

        if (AndroidTv.IsAndroidTv())
            EventSystem.current.SetSelectedGameObject(gameObject);
        
        Animator anim = GetComponent<Animator>();

        if (anim != null)
        {
            anim.SetTrigger("Highlighted");
        }
    }

    void OnDisable()
    {
        if (AndroidTv.IsAndroidTv())
            EventSystem.current.SetSelectedGameObject(previousSelected);
    }
}
