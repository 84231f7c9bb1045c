/*
 * Helpers that filter searchable objects by distance and, optionally, by ward access, and that
 * give TextMeshPro text a thin black outline.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Zen.Lib;

namespace EvsaNex;

internal static class Extensions
{
    internal static IEnumerable<T> InRange<T>(this IEnumerable<T> list, Vector3 srcPosition, float range, bool ignoreWards = true) where T : ISearchable
    {
        // Squared distances skip the square root: with range 2 the limit is 4, so an object 1.9
        // away (3.61) passes.
        var rangeSqr = range * range;
        return list.Where(obj => srcPosition.DistanceToSqr(obj.Position) < rangeSqr && (ignoreWards || obj.Position.CanAccessWard()));
    }
    internal static void ApplyOutline(this TMP_Text text)
    {
        text.outlineColor = Color.black;
        text.outlineWidth = 0.05f;
    }
}
