/*
 * Keeps one named child active in each configured group of transforms and switches it by group and
 * child name. Start applies each group's initial name. EnableObject and EnableObjectCommand look a
 * group up by name and hand it to EnableObjectInGroup, which activates the matching children
 * before deactivating the rest. Failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Catastrophe
{
    /// <summary>
    /// Put this on the parent transform of a bunch of objects.  Allows you to find and SetActive the named child
    /// </summary>
    public class ObjectEnabler : MonoBehaviour
    {
        public List<ObjectGroup> groups;

        private void Start()
        {
            // Runs once for every group. Each group's nameOfInitialActive must match one of its
            // children, or that group is left as the scene had it.
            for(int i = 0; i < groups.Count; i++)
            {
                EnableObjectInGroup(groups[i], groups[i].nameOfInitialActive);
            }
        }

        /// <summary>
        /// Enable an object based on the group name and the named object in that group
        /// </summary>
        public void EnableObject(string groupName, string nameStr)
        {
            ObjectGroup objectGroup;
            if (FindObjectGroup(groupName, out objectGroup))
            {
                EnableObjectInGroup(objectGroup, nameStr);
            }
            else
            {
                Debug.LogError(string.Format("{0} does not have a group called {1}", gameObject.name, groupName));
            }
        }

        /// <summary>
        /// Pass a string of format ObjectName=Number
        /// </summary>
        public void EnableObjectCommand(string enableObjectCommand)
        {
            // Example: "Hats=2" selects the child named "2" in group "Hats". Text with no '=', or
            // with two '=' signs, splits into a count other than 2 and is rejected.
            string[] splits = enableObjectCommand.Split('=');
            if (splits.Length != 2)
            {
                Debug.LogError(string.Format("Command='{0}'. Was expecting format ObjectName=Number", enableObjectCommand));
            }
            else
            {
                EnableObject(splits[0], splits[1], enableObjectCommand);
            }
        }

        private void EnableObject(string groupName, string nameStr, string enableObjectCommand)
        {
            ObjectGroup objectGroup;
            if (FindObjectGroup(groupName, out objectGroup))
            {
                try                
                {
                    // false means no child in the group has that name, and the group's active
                    // states are left unchanged.
                    if (!EnableObjectInGroup(objectGroup, nameStr))
                    {
                        Debug.LogError(string.Format("Command='{0}'. Trying to enable {1} but it is not a child of {2}", enableObjectCommand, nameStr, groupName));
                    }
                }
                catch (FormatException formateException)
                {
                    Debug.LogError(string.Format("Command='{0}'. Was expecting an integer after the equals. {1}", enableObjectCommand, formateException));
                }
            }
            else
            {
                Debug.LogError(string.Format("Command='{0}'. {1} does not have a group called {2}", enableObjectCommand, gameObject.name, groupName));
            }
        }

        private bool FindObjectGroup(string groupName, out ObjectGroup objectGroup)
        {
            // On a miss the out value is a fresh default group, so callers never read an
            // unassigned value. Callers only use it when true is returned.
            objectGroup = new ObjectGroup();
            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                // The match is exact and case-sensitive. The first group with a given name wins
                // over any later duplicates.
                if (group.groupName == groupName)
                {
                    objectGroup = group;
                    return true;
                }
            }
            return false;
        }
             
        private bool EnableObjectInGroup(ObjectGroup objectGroup, string nameOfInitialActive)
        {
            bool found = false;
            List<GameObject> objectsToDeactivate = new List<GameObject>();
            for (int i = 0; i < objectGroup.objects.Count; i++)
            {
                Transform childTransform = objectGroup.objects[i];
                // Empty list slots are skipped rather than failing the whole switch.
                if (null != childTransform)
                {
                    // Every child with the matching name is enabled, so duplicate names leave
                    // several children active.
                    bool enableChild = childTransform.name == nameOfInitialActive;
                    GameObject obj = childTransform.gameObject;
                    if (obj != null)
                    {
                        if (enableChild)
                        {
                            // enable now so that it is activated before we disable the previously active object
                            obj.SetActive(enableChild);
                            found = true;
                        }
                        else
                        {
                            // disable later, once the named object is active
                            objectsToDeactivate.Add(obj);
                        }
                    }
                }
            }

            // Deactivation happens only when a match was found, so a wrong name does not leave the
            // whole group hidden.
            if (found)
            {
                for (int i = 0; i < objectsToDeactivate.Count; i++)
                {
                    objectsToDeactivate[i].SetActive(false);
                }
            }
            return found;
        }
    }
}
