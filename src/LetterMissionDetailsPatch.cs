using System;
using UnityEngine;

namespace PostalExpansion
{
    // Looks up the mission page's labels, inactive ones included.
    internal static class LetterMissionDetailsPatch
    {
        // The TextMesh on the object of that name under root, or null.
        internal static TextMesh FindText(Transform root, string name)
        {
            return Find(root, text => text.name == name);
        }

        // The first TextMesh under root whose text is content, or null, also for a null root.
        internal static TextMesh FindTextByContent(Transform root, string content)
        {
            return root != null ? Find(root, text => text.text == content) : null;
        }

        private static TextMesh Find(Transform root, Func<TextMesh, bool> match)
        {
            foreach (TextMesh text in root.GetComponentsInChildren<TextMesh>(true))
            {
                if (match(text))
                {
                    return text;
                }
            }

            return null;
        }
    }
}
