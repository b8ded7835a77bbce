/*
 * Test component that initialises ActionManager, then plays action number index on its Animator.
 */
using UnityEngine;
using AppMain;

public class testAction : MonoBehaviour {

    public int index;

    void Start ()
    {
        ActionManager.init();

        ActionManager.playAction(GetComponent<Animator>(), index);
    }

}
