namespace RCRU.Engine.AI
{
}
