/*
 * Finds WPF elements by walking the visual tree with VisualTreeHelper. It searches upward for the
 * nearest ancestor of a type, or downward depth-first for all descendants of a type or the first
 * one matching a name. Both downward searches recurse once per tree level.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace VeldaRel.Common.Helper
{
    public class CetElementHelper
    {
        /// <summary>获取父级元素</summary>
        /// <typeparam name="T">目标对象</typeparam>
        /// <param name="obj">根控件</param>
        public T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            // The search starts at the parent, so obj itself is never returned even when it is a
            // T. The result is null once the root is passed.
            DependencyObject target = VisualTreeHelper.GetParent(obj);
            for (DependencyObject parent = target; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T)
                {
                    return (T)parent;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取指定元素的所有指定类型的子控件
        /// </summary>
        /// <param name="obj">控件对象</param>
        public List<T> GetChildObjects<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject child = null;

            var childList = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {

                child = VisualTreeHelper.GetChild(obj, i);

                // Matches are collected in pre-order, with an element listed before its own
                // descendants. A match's subtree is still searched, so nested matches are
                // included.
                if (child is T)
                    childList.Add((T)child);

                childList.AddRange(GetChildObjects<T>(child));
            }

            return childList;
        }
        /// <summary>
        /// 获取指定名称的子控件对象
        /// </summary>
        /// <typeparam name="T">控件</typeparam>
        /// <param name="obj">根对象</param>
        /// <param name="name">子控件名称</param>
        public T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                // The non-short-circuit | evaluates both sides. A null or empty name matches any
                // T, returning the first one met in depth-first order.
                if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)child;
                }
                else
                {
                    // Searches the whole subtree of this child before moving on to the next
                    // sibling.
                    T grandChild = GetChildObject<T>(child, name);

                    if (grandChild != null)
                        return grandChild;
                }
            }
            return null;
        }
    }
}
