namespace EldeVia.RPG.Inventory
{
}
