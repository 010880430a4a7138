/*
 * Dialogue panel that keeps the KoDialogueData from its first spawn argument, which
 * KoDialogueManager reads when the panel closes, and holds a queued back action while it is alive.
 */
using System;
using Quavarel.Managers;

namespace Quavarel.UI
{
    public class KoDialoguePanelBase : UIPanelBase
    {
        public KoDialogueData data;

        private Guid backActionGUID;

        public override void OnInitialize( object[] args )
        {
            base.OnInitialize( args );
            if( args.Length >= 1 )
            {
                // The as-cast leaves data null when the first argument is not a KoDialogueData.
                data = args[ 0 ] as KoDialogueData;
            }

            if( KoBackActionListener.Exists )
            {
                backActionGUID = KoBackActionListener.Get.EnqueueAction( () =>
                    {
                        
                    } );
            }
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            if( KoBackActionListener.Exists )
            {
                KoBackActionListener.Get.Dequeue( backActionGUID );
                // Cleared to an empty Guid after the entry is dequeued.
                backActionGUID = new Guid();
            }
        }
    }
}
