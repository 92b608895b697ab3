/*
 * Transform helpers: depth-first searches of a hierarchy for a named transform or the first
 * component of a type, and conversion of points and vectors from one transform's local space into
 * another's.
 */
using UnityEngine;

namespace Mivorio
{
	public static class TransformExt
	{
		/// <summary>
		/// Checks the transform itself before its children, so the root wins when it has the name;
		/// returns null when nothing in the subtree matches.
		/// </summary>
		public static Transform FindChildDeep(this Transform transform, string name)
		{
			if(transform.name == name)
				return transform;

			for(int i = 0; i < transform.childCount; ++i)
			{
				var r = TransformExt.FindChildDeep(transform.GetChild(i), name);
				if(r != null)
					return r;
			}

			return null;
		}

		public static T FindComponentDeep<T>(this Transform transform)
			where T : Component
		{
			var component = transform.GetComponent<T>();
			if(component != null)
				return component;

			foreach(Transform child in transform)
			{
				component = child.FindComponentDeep<T>();
				if(component != null)
					return component;
			}
				
			return null;
		}

		public static Vector3 TransformPointTo(this Transform transform, Vector3 point, Transform target)
		{
			// A null target means world space, so the point is only taken out of this transform's
			// local space.
			if(target != null)
				return target.InverseTransformPoint(transform.TransformPoint(point));
			else
				return transform.TransformPoint(point);
		}

		public static Vector3 TransformVectorTo(this Transform transform, Vector3 vector, Transform target)
		{
			if(target != null)
				return target.InverseTransformVector(transform.TransformVector(vector));
			else
				return transform.TransformVector(vector);
		}
	}
}
