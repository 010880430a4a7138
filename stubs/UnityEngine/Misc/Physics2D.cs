// Stand-in for Unity's 2D physics, only as far as the game clicks: Collider2D/BoxCollider2D hold their shape,
// Rigidbody2D its values; Physics2D.RaycastAll hits every enabled collider on an active object whose box contains
// the ray's origin (the game casts with a zero direction at a click). No simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;

		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

		internal virtual bool Contains(Vector2 point) { return false; }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		internal override bool Contains(Vector2 point)
		{
			Vector3 center = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
			Vector3 scale = transform.lossyScale;
			float hx = Math.Abs(m_Size.x * scale.x) / 2f;
			float hy = Math.Abs(m_Size.y * scale.y) / 2f;
			return point.x >= center.x - hx && point.x <= center.x + hx && point.y >= center.y - hy && point.y <= center.y + hy;
		}
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public Vector2 velocity { get; set; }
		public float gravityScale { get; set; } = 1f;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		/// <summary>
		/// The default mask here is -1, so every layer is hit. Unity's default,
		/// Physics2D.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
		/// </summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, -1); }
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, -1); }

		/// <summary>
		/// This stub ignores direction and distance and tests only whether the origin lies inside
		/// each collider. Unity sweeps along the direction up to the distance and orders the hits
		/// by distance.
		/// </summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Object o in Runtime.FindObjects(typeof(Collider2D)))
			{
				Collider2D c = (Collider2D)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Contains(origin)) hits.Add(new RaycastHit2D { collider = c, point = origin, distance = 0f });
			}
			return hits.ToArray();
		}
	}
}
