using System;

namespace QuaviVex.HybridWebViewLib
{
    /// <summary>
    /// One named callback that pages call by name through InvokeAction.
    /// </summary>
    public class ItemAction
    {
        public string Name { get; set; }
        public Action<string> Action { get; set; }

        public ItemAction()
        {
            Name = "";
            Action = null;
        }

        public ItemAction(string name, Action<string> action)
        {
            Name = name;
            Action = action;
        }

        /// <summary>
        /// Shallow copy that shares the same delegate instance.
        /// </summary>
        public ItemAction(ItemAction item)
        {
            Name = item.Name;
            Action = item.Action;
        }
        public bool CheckEmptyName()
        {
            // A null name is not counted as empty; only the empty string is.
            return Name == "";
        }

        public bool CheckEmptyAction()
        {
            return Action == null;
        }
    }
}
