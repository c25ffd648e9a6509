namespace RCRU.Engine.LocalData
{
}
