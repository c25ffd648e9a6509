namespace Galaxy.Api
{
}
