/*
 * Base for inventory panels: InventoryScreen calls OnReset and OnObjectReleased and listens to
 * Closed, which a panel raises through notifyClosed once an item has been used.
 */
using UnityEngine;
using System;
using aldetor.util;

namespace aldetor.ui
{
    public abstract class InventorySubUI : MonoBehaviour
    {
        public abstract void OnReset();
        public abstract void OnObjectReleased();

        public event System.Action Closed;

        protected void notifyClosed()
        {
            if (this.Closed != null)
            {
                this.Closed();
            }
        }
    }
}
