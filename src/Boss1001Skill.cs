/*
 * None is -1, so the default value 0 is InkCrossfire rather than None.
 */
using System;

[Serializable]
public enum Boss1001Skill
{
    None=-1,
    InkCrossfire,
    InkWiper,
    InkSpit_Falling,
    HorizontalSweep,
    TentacleCage,
    InkHoming,
}
