// Stands in for Nancy's IRootPathProvider: where the application's files live.
namespace Nancy
{
    public interface IRootPathProvider
    {
        string GetRootPath();
    }
}
