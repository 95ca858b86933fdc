namespace DataAccess.Cache
{
    public class CacheDeBanco
    {
    }
}
