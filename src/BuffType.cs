/*
 * Serializable elemental buff kinds; None is -1 and the elements run 0 to 3.
 */
using System;

[Serializable]
public enum BuffType{
    None=-1,
    Poison=0,
    Fire=1,
    Ice=2,
    Electric=3,
}
