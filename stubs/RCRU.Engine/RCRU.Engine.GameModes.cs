namespace RCRU.Engine.GameModes
{
}
