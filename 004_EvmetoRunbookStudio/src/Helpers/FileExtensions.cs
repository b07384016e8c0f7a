/*
 * Declares sequentially laid out integer structs for a rectangle given by its four edges and for a
 * point, keeping field order for native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmeto.RunbookStudio.Helpers;

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct RECT(int left, int top, int right, int bottom)
{
    public int Left = left;
    public int Top = top;
    public int Right = right;
    public int Bottom = bottom;
}

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public struct POINT(int x, int y)
{
    public int X = x;
    public int Y = y;
}
