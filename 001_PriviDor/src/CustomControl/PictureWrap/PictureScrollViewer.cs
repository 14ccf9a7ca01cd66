/*
 * Helpers for searching the visual tree: FindElementRecursive does a depth-first search for the
 * first descendant whose exact runtime type matches, and FindVisualState picks a named
 * VisualStateGroup from an element's groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Tasks;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using System.Windows.Interop;
using PriviDor.DataModel;
using Microsoft.Phone;
using PriviDor.ViewModel;


namespace PriviDor.CustomControl.PictureWrap
{
    public static class PictureScrollViewer
    {
        /// <summary>
        /// Finds the element recursive.
        /// Find control in parent control.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="targetType">Type of control.</param>
        /// <returns></returns>
        public static UIElement FindElementRecursive(FrameworkElement parent, Type targetType)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            UIElement retVal = null;
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    object child = VisualTreeHelper.GetChild(parent, i);
                    // The comparison is on the exact type, so subclasses of targetType do not
                    // match.
                    if (child.GetType() == targetType)
                    {
                        return child as UIElement;
                    }
                    // Depth-first: a child's whole subtree is searched before its next sibling, so
                    // the first match in that order wins.
                    retVal = FindElementRecursive(child as FrameworkElement, targetType);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Finds the VisualState.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static VisualStateGroup FindVisualState(FrameworkElement element, string name)
        {
            // A null element yields null instead of querying the manager.
            if (element == null)
            {
                return null;
            }

            // Only groups attached to this element itself are searched, not those of its
            // descendants.
            IList groups = VisualStateManager.GetVisualStateGroups(element);

            foreach (VisualStateGroup group in groups)
            {
                // Names match case-sensitively; the first group with that name is returned, or
                // null if none matches.
                if (group.Name == name)
                {
                    return group;
                }
            }

            return null;
        }

    }
}
