namespace RCRU.Engine.Controllers
{
}
