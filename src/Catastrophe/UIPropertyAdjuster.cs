/*
 * Every frame, in edit mode as well as play mode, reads the parent's RectTransform height,
 * optionally subtracts param from it, and writes the result as this object's own height.
 */
namespace Catastrophe
{
	using UnityEngine;

	[ExecuteInEditMode]
	public class UIPropertyAdjuster : MonoBehaviour
	{
		public enum PropertyType
		{
			Undefined,
			RectTransformHeight = 10,
		}

		public enum OperationType
		{
			Copy,
			Subtract,
		}

		public PropertyType sourceParentProperty = PropertyType.Undefined;
		public PropertyType targetProperty = PropertyType.Undefined;
		public OperationType operation = OperationType.Copy;

		public float param = 0f;

		void Update()
		{
			// With no source set, nothing is read or written.
			if (sourceParentProperty == PropertyType.Undefined) return;

			float value = 0;

			switch (sourceParentProperty)
			{
				case PropertyType.RectTransformHeight:
					// The explicit cast throws unless the parent's transform is a RectTransform,
					// so the object needs a UI parent.
					RectTransform targetRect = (RectTransform)gameObject.transform.parent.transform;
					value = targetRect.rect.height;
					break;
				default:
					throw new System.NotImplementedException("unknown case " + sourceParentProperty);
			}

			switch (operation)
			{
				case OperationType.Copy:
					break;
				case OperationType.Subtract:
					// Example: a parent height of 300 with param 40 gives a height of 260.
					value -= param;
					break;
				default:
					throw new System.NotImplementedException("unknown case " + operation);
			}

			switch (targetProperty)
			{
				case PropertyType.Undefined:
					// An undefined target still computes the value but writes nothing.
					break;
				case PropertyType.RectTransformHeight:
					RectTransform transform = (RectTransform)gameObject.transform;
					// Sets the actual vertical size to value and keeps the current anchors.
					transform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, value );
					break;
				default:
					throw new System.NotImplementedException("unknown case " + sourceParentProperty);

			}
		}
	}
}
