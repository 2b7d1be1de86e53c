namespace syvitia.admin.page {
    public partial class welcome
    {
    }
}
