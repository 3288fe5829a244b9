/*
 * Empty MonoBehaviour base that Stars derives from. It adds no members.
 */
using UnityEngine;

public class StarTarget : MonoBehaviour
{
}
