/*
 * Walks up the parent chain, skipping the element itself, and returns the nearest ancestor of type
 * T, or null once the root is passed.
 */
using Microsoft.Maui;

namespace SelneNix.Utils;

public static class ElementExt
{
#pragma warning disable CS8603
    public static T GetParentElement<T>(this IElement element) where T : Element
    {
        while (true)
        {
            element = element.Parent;
            if (element == null)
            {
                break;
            }

            if (element is T t)
            {
                return t;
            }
        }

        return null;
    }
#pragma warning restore CS8603
}
