namespace RCRU.Engine.Limbs
{
}
