/*
 * Maps the Multiply, Add and Set modifier kinds to one-character symbols for display; any other
 * kind, AddBySeconds included, logs a warning and yields "ERROR".
 */
using UnityEngine;

namespace CryingSuns.Tools
{
    public static class AttributeModifierTypeExtensions
    {
        public static string ToShortDescription(this AttributeModifierType _type)
        {
            switch (_type)
            {
                case AttributeModifierType.Multiply:
                    return "x";
                case AttributeModifierType.Add:
                    return "+";
                case AttributeModifierType.Set:
                    return "=";
                default:
                    Debug.LogWarning("Unkown Attribute Modifier Type: " + _type);
                    return "ERROR";
            }
        }
    }
}
