/*
 * Has no members, so adding it changes nothing at run time.
 */
using UnityEngine;

public class SkillBasedMovement : MonoBehaviour {
}
