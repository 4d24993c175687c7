/*
 * Serializable drop chance mode, Single or Multiple, with Single at zero as default.
 */
using System;

[Serializable]
public enum DropChanceType
{
    Single,
    Multiple
}
