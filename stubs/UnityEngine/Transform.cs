// Stand-in for the Unity engine's Transform: a parent, children and positions without rotation or
// scale in them; angles kept in degrees in [0, 360).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		Vector3 localAngles;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position, angles = eulerAngles;
				SetParentLocal(value);
				position = world;
				eulerAngles = angles;
			}
		}

		internal void SetParentLocal(Transform value)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
		}

		public Vector3 position
		{
			// Unlike Unity, the world position is the parent's position plus the local one,
			// leaving out the parent's rotation and scale.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Vector3 localEulerAngles
		{
			get { return localAngles; }
			set { localAngles = Quaternion.Normalize(value); }
		}

		public Vector3 eulerAngles
		{
			get { return parentTransform == null ? localAngles : Quaternion.Normalize(parentTransform.eulerAngles + localAngles); }
			set { localEulerAngles = parentTransform == null ? value : value - parentTransform.eulerAngles; }
		}

		public Quaternion localRotation
		{
			get { return Quaternion.Euler(localEulerAngles); }
			set { localEulerAngles = value.eulerAngles; }
		}

		public Quaternion rotation
		{
			get { return Quaternion.Euler(eulerAngles); }
			set { eulerAngles = value.eulerAngles; }
		}

		public int childCount { get { return children.Count; } }

		public Transform Find(string name)
		{
			return children.Find(c => c.gameObject.name == name);
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
	}
}
