/*
 * None is -1, so the default value 0 is SmallSwordWave, not None.
 */
using System;

[Serializable]
public enum Boss1000Skill
{
    None=-1,
    SmallSwordWave,
    LargeSwordWave,
    SectorSpike,
    CircularSpike,
    FullScreenSpike,
    Teleport
}
