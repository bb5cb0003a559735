/*
 * Declares the parameterless delegate behind the ball's BallInHole event and a three-value command
 * enum.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameFramework;

namespace wp7MiniGolf
{
    public delegate void BallInHoleDelegate();
}

namespace wp7MiniGolf.Map
{
    internal enum Cmds { None, Tiles, Object }
}
