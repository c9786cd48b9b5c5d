using SQLite;
using System;
using System.Threading.Tasks;

namespace dNav.Database
{

    /// <summary>
    /// Data layer for the user demographic rows; the outcome of an add is reported in the StatusMessage property
    /// </summary>
    public class UserDemographicRepository
    {
        /// <summary>
        /// Opened in the constructor and kept for the life of this repository.
        /// </summary>
        SQLiteAsyncConnection connection;

        public string StatusMessage { get; set; }

        public UserDemographicRepository(string dbPath)
        {
            connection = new SQLiteAsyncConnection(dbPath);
        }


        /// <summary>
        /// Failures never reach the caller. They only land in StatusMessage, so callers must read
        /// it to learn the outcome.
        /// </summary>
        public async Task AddNewUserDemographicAsync( int localID )
        {
            int result = 0;
            try
            {
                // Written with its key, which InsertAsync would leave to AutoIncrement.
                result = await connection.ExecuteAsync( "INSERT INTO UserDemographic (LocalID) VALUES (?)", localID );

                // Set a status message here
                StatusMessage = string.Format( "{0} record(s) added under identifier [localID: {1}]", result, localID );
            }
            catch ( Exception ex )
            {
                StatusMessage = string.Format( "Failed to add UserDemographic. Error: {0}", ex.Message );
            }
            return;
        }

        public async Task<UserDemographic> GetUserDemographic( int localID )
        {
            // GetAsync throws when no row has this key, and nothing here catches it.
            return await connection.GetAsync<UserDemographic>( localID );
        }

    } // end of class UserDemographicRepository

} // end of namespace dNav.Database
