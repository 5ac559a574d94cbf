/*
 * A Window base class that keeps a list of registered OChildWindow instances. It asks each child
 * to UpdatePosition whenever the window moves or changes state, and it closes every child when it
 * closes itself. Children are added and removed through internal methods, so only code in this
 * assembly can register them.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace UICommons
{
    /// <summary>
    /// 可承载OChildWindow的窗口基类：窗口移动或改变状态时，子窗口跟随重新定位；窗口关闭时子窗口一并关闭
    /// </summary>
    public class OWindow : Window
    {
        private List<OChildWindow> mChildWindows = new List<OChildWindow>();

        internal void AddChildWindow(OChildWindow child)
        {
            // Adding the same child twice does nothing, so each child is updated and closed once.
            if (!mChildWindows.Contains(child))
            {
                mChildWindows.Add(child);
            }
        }

        internal void RemoveChildWindow(OChildWindow child)
        {
            mChildWindows.Remove(child);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            UpdateChildWindows();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            UpdateChildWindows();
        }

        protected override void OnClosed(EventArgs e)
        {
            // A snapshot is iterated, so the list can change during child.Close without breaking
            // the loop.
            foreach (OChildWindow child in mChildWindows.ToArray())
            {
                child.Close();
            }
            // The list is emptied before the base close, so no later location or state event
            // reaches the closed children.
            mChildWindows.Clear();
            base.OnClosed(e);
        }

        private void UpdateChildWindows()
        {
            // A snapshot is iterated here too, so registration changes made during UpdatePosition
            // cannot break the loop.
            foreach (OChildWindow child in mChildWindows.ToArray())
            {
                child.UpdatePosition();
            }
        }
    }
}
