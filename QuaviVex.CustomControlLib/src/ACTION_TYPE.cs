/*
 * Enumerates the kinds of animation and timing action a view can run.
 */
namespace QuaviVex.CustomControlLib.Action
{
    using System;

    public enum ACTION_TYPE
    {
        JUMP_TO,
        MOVE_TO,
        SCALE_TO,
        ROTATE_TO,
        FADE_IN,
        FADE_OUT,
        DELAY,
        SEQUENCE
    }
}
