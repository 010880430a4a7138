// Stand-in for Unity's AsyncOperation: progress and isDone of a background operation that the player loop advances
// (a scene load stops at 0.9 while allowSceneActivation is false).
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		bool m_AllowSceneActivation = true;

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }
		/// <summary>
		/// Only stored here, whereas Unity uses it to order pending operations.
		/// </summary>
		public int priority { get; set; }

		public bool allowSceneActivation
		{
			get { return m_AllowSceneActivation; }
			set { m_AllowSceneActivation = value; }
		}

		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			m_Progress = 1f;
			m_IsDone = true;
			Action<AsyncOperation> handler = completed;
			if (handler != null) handler(this);
		}

		internal static AsyncOperation Done()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_Progress = 1f;
			op.m_IsDone = true;
			return op;
		}
	}
}
