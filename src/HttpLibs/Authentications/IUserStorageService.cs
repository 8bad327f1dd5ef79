/*
 * Stores, checks for, reads and deletes the StorageModel kept for the user.
 */
namespace HttpLibs.Authentications
{
    public interface IUserStorageService
    {
        void Store(StorageModel detail);
        bool Has();
        StorageModel Get();
        void Delete();
    }
}
