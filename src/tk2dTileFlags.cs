/*
 * Bit flags for flipping and rotating a tile, kept in bits 24 through 26.
 */
using System;

[Flags]
public enum tk2dTileFlags
{
  // tk2dTile.flags
  None = 0,
  FlipX = 1 << 24,
  FlipY = 1 << 25,
  Rot90 = 1 << 26,
}
