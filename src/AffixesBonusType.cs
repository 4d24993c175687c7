/*
 * Serializable kinds of affix bonus: flat, percent or special, with flat as default.
 */
using System;

[Serializable]
public enum AffixesBonusType
{
    flat,
    percent,
    special
}
