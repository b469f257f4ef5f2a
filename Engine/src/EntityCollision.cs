/*
 * Collision callback delegates: the start handler returns a bool, the end handler nothing.
 */
namespace Engine
{
    public delegate bool OnEntityCollision(CollisionInfo col_info);
    public delegate void OnEntityCollisionEnd(CollisionInfo col_info);
}
