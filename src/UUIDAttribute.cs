/*
 * An empty PropertyAttribute used as a field marker; it stores no data.
 */
using UnityEngine;

namespace aldetor
{
    public class UUIDAttribute : PropertyAttribute
    {
    }
}
