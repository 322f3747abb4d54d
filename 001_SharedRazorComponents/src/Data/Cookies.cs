namespace SharedRazorComponents.Data
{
}
