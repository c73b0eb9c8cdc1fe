/*
 * A MonoBehaviour component whose Start method has an empty body.
 */
using UnityEngine;

namespace TaldaRio
{
	public class ShaderFixer : MonoBehaviour
	{
        void Start () {}
	}
}
