/*
 * Empty component that requires a Team on its GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(Team))]
public class UITeam : MonoBehaviour {

}
