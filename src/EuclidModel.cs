using UnityEngine;

namespace live2d.Euclid
{
	/// <summary>
	/// Sits on the model's object and holds its config; the cameras that show it make its backends.
	/// </summary>
	public class EuclidModel : MonoBehaviour {
		[SerializeField] public EuclidModelConfig configure = new EuclidModelConfig();
	}
}
