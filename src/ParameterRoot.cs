/*
 * During rendering, writes the value of each active direct child's ParameterObject to the model
 * under that object's NameCache; children without the component and grandchildren are skipped.
 */
using UnityEngine;
using live2d.Euclid.SDKUnity.Native;

namespace live2d.Euclid{
	[DisallowMultipleComponent]
	public sealed class ParameterRoot : MonoBehaviour {
		internal void GatherParameters(EuclidModelNative model){
			for(int i =0,l=this.transform.childCount;i!=l;i++){
				var target = this.transform.GetChild(i);
				if(target.gameObject.activeInHierarchy==false)
					continue;
				var parameterObject = target.GetComponent<ParameterObject>();
				if(parameterObject == null)
					continue;
				model.SetParameterValue(parameterObject.NameCache,parameterObject.value);
			}
		}
	}
}
