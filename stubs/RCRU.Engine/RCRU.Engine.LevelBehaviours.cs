namespace RCRU.Engine.LevelBehaviours
{
}
