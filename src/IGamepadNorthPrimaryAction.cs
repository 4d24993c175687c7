/// <summary>
/// Marks a screen whose main action (forge, buy, go, confirm...) sits on the gamepad North
/// (Y / Triangle) button, pressed through the screen's own hint bar or input handling. The
/// interface declares no members; nothing is called through it.
/// </summary>
public interface IGamepadNorthPrimaryAction
{
}
