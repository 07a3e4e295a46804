/*
 * Kinds of item attachment: prefix, suffix, socket or attribute.
 */
using System;

namespace EldeVia.RPG.Inventory
{
    public enum AttachmentType { Prefix, Suffix, Socket, Attribute }
}
