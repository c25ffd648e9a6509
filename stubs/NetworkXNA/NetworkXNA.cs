namespace NetworkXNA
{
}
