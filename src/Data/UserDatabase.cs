/*
 * Keeps Mobile_User records in a local SQLite file through one asynchronous connection that all
 * methods share. The constructor creates the table before it returns, and saving looks the
 * username up first to choose between update and insert.
 */
using MobileApp.ProfileEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace MobileApp.Data
{
    public class UserDatabase
    {
        readonly SQLiteAsyncConnection database;

        /// <summary>
        /// 注入dbPath
        /// </summary>
        public UserDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath, true);
            // Wait blocks until the table exists, so no later query can run against a missing
            // table.
            database.CreateTableAsync<Mobile_User>().Wait();
        }
        /// <summary>
        /// 获取Mobile_User列表
        /// </summary>
        public Task<List<Mobile_User>> GetItemsAsync()
        {
            return database.Table<Mobile_User>().ToListAsync();
        }
        /// <summary>
        /// 通过Username获取Mobile_User
        /// </summary>
        public Task<Mobile_User> GetItemAsync(string username)
        {
            // Resolves to null when no stored user has this username.
            return database.Table<Mobile_User>().Where(i => i.Username == username).FirstOrDefaultAsync();
        }
        /// <summary>
        /// 保存Mobile_User
        /// </summary>
        public async Task<int> SaveItemAsync(Mobile_User item)
        {
            // Username is the primary key, so a match means the row exists and UpdateAsync
            // overwrites it; otherwise the item is inserted as a new row.
            var storedUser = await database.Table<Mobile_User>().Where(i => i.Username == item.Username).FirstOrDefaultAsync();
            if (storedUser != null)
                return await database.UpdateAsync(item);
            else
                return await database.InsertAsync(item);
        }
        /// <summary>
        /// 删除Mobile_User
        /// </summary>
        public Task<int> DeleteItemAsync(Mobile_User item)
        {
            return database.DeleteAsync(item);
        }
    }
}
