/*
 * Serializable quality tiers White to Red, numbered from 1, so zero is unnamed.
 */
using System;

[Serializable]
public enum QualityType
{
    White=1,
    Green,
    Blue,
    Purple,
    Orange,
    Red,
}
