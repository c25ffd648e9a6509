namespace RCRU.Engine.LevelBehaviours.Levels
{
}
