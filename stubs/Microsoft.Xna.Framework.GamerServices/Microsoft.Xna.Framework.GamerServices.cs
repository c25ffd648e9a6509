namespace Microsoft.Xna.Framework.GamerServices
{
}
