/*
 * Shows a score popup text and destroys its object once the text's current animation clip has
 * finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpTextScript : MonoBehaviour {

    private Animator animator;
    public Text damageText;

    void OnEnable () {
        animator = damageText.GetComponent<Animator>();
        // The clip playing on layer 0 when the object is enabled sets the popup's lifetime.
        AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
        Destroy(gameObject, clipInfo[0].clip.length);
    }

    public void SetText(string text) { 
        damageText.text = text;
    }

}
