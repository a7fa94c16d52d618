/*
 * Gives access to an object's list of weak resource references.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor {
    public interface IHasWeakReference {
        List<IWeakReference> GetWeakReferences();
    }
}
