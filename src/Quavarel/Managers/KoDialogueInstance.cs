/*
 * Wraps one dialogue's data with a listener built from each of its requirementInits, and calls the
 * callback once all of them report completion. Every listener's satisfied event re-runs
 * RefreshState, which latches areAllRequirementsMet, fires the callback a single time and disposes
 * the listeners.
 */
namespace Quavarel.Managers
{
  using System;
  using System.Collections.Generic;

  using Quavarel.Utils;

  internal class KoDialogueInstance : IDisposable
  {
    private List<KoActionListener> actionListeners = new List<KoActionListener>();

    public KoDialogueInstance(KoDialogueData data, DialogueReadyToSpawnCallback callback)
		{
			this.data = data;
			this.callback = callback;

			for (int i = 0; i < data.requirementInits.Count; i++)
			{
        KoActionListenerInit init = data.requirementInits[i];
        KoActionListener actionListener = new KoActionListener(init);

        actionListeners.Add(actionListener);

        actionListener.onActionListenerSatisfied += (
          (listener, satisfied) => {
            RefreshState();
          }
        );
			}

			// With an empty requirementInits list, isDone stays true, so the callback fires before
			// the constructor returns.
			RefreshState();
		}

    internal KoDialogueData data
    {
      get;
      private set;
    }

		internal bool areAllRequirementsMet
    {
      get;
      private set;
    }

		internal DialogueReadyToSpawnCallback callback
		{
			get;
			private set;
		}

		public void RefreshState()
		{
			// Once latched, later listener events do nothing, which keeps the callback from firing
			// twice.
			if (!areAllRequirementsMet)
			{
				bool isDone = true;

        actionListeners.ForEach((listener) => {
          isDone &= listener.IsCompleted;
        });

        // Assignment inside the condition both stores the result and branches on it.
        if (areAllRequirementsMet = isDone)
        {
          if (callback != null)
          {
            callback(this);
          }

          // Dispose

          actionListeners.ForEach((listener) => {
            listener.Dispose();
          });
        }
			}
		}

    public void Dispose()
    {
      actionListeners.ForEach((listener) => {
        listener.Dispose();
      });
      actionListeners.Clear();
    }


    internal delegate void DialogueReadyToSpawnCallback(KoDialogueInstance dialogue);
  }
}
