/*
 * An empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using DataReflection;

public class AutoMemberConnector : MonoBehaviour
{
}
