/*
 * Unity component that declares no members of its own beyond MonoBehaviour's.
 */
using UnityEngine;

namespace UnitySense
{
	public class AccountMenuView : MonoBehaviour
	{
	}
}
