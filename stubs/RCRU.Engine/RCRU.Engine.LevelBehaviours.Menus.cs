namespace RCRU.Engine.LevelBehaviours.Menus
{
}
