/*
 * Serializable material kinds, six in all, with Bone as the default value.
 */
using System;

[Serializable]
public enum MaterialType
{
    Bone,
    Tendon,
    Brain,
    Nerve,
    Skin,
    Blood
}
