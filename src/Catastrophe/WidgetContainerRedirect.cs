/*
 * Adapts two backends to IWidgetContainerUI. WidgetContainerRedirect forwards each call to a
 * UIPopulator for one fixed panel index. ObjectContainerRedirect edits a plain list of IListIndex
 * items and keeps each item's ListIndex equal to its list position.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavarel;

namespace Catastrophe
{
    public class WidgetContainerRedirect : IWidgetContainerUI
    {
        private UIPopulator mPopulator;
        private int mPanelIndex;

        public WidgetContainerRedirect(UIPopulator populator, int panelIndex)
        {
            mPopulator = populator;
            mPanelIndex = panelIndex;
        }

        public void Reformat()
        {
            mPopulator.Reformat(mPanelIndex);
        }

        public void Remove(IWidgetUI widgetToRemove)
        {
            mPopulator.Remove(mPanelIndex, widgetToRemove);
        }

        public void RemoveAll()
        {
            mPopulator.RemoveAll(mPanelIndex);
        }
    }

    class ObjectContainerRedirect<T> : IWidgetContainerUI where T : IListIndex
    {
        private List<T> mObjectList;

        public ObjectContainerRedirect(List<T> list)
        {
            mObjectList = list;
        }

        public void Reformat()
        {
        }

        public void Remove(IWidgetUI widgetToRemove)
        {
            // The widget must be a T in the list. After RemoveAt, the items that follow are
            // renumbered: removing position 2 of 5 gives the former items 3 and 4 ListIndex 2 and
            // 3.
            int deadIndex = mObjectList.IndexOf((T)widgetToRemove);
            mObjectList.RemoveAt(deadIndex);

            for (int i = deadIndex; i < mObjectList.Count; ++i)
            {
                T trackee = mObjectList[i];
                trackee.ListIndex = i;
            }
        }

        public void RemoveAll()
        {
            mObjectList.Clear();
        }
    }
}
