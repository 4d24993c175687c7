/*
 * Serializable item slot info kind: Item, Star or Both, with Item as default.
 */
using System;

[Serializable]
public enum ItemSlotInfoType
{
    Item,
    Star,
    Both,
}
