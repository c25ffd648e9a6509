namespace RCRU.Engine.AssetManagement
{
}
