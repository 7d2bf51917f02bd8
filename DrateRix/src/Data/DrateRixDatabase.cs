/*
 * Wraps the SQLite connection that the platform's ISQLiteService supplies. Downloaded lists are
 * cached through Replace, which deletes every row of a table and inserts the new set in one
 * transaction. Risks are replaced per policy, and alerts keep their read flag across refreshes.
 * New claims and their images are numbered here from the highest stored id, and products go into a
 * single JSON row. CreateDatabaseAsync must run before the other calls so the tables exist.
 */
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DrateRix.Data
{
	/// <summary>
	/// The local store: the signed-in user's profile, the configuration and the last data read, kept
	/// for offline use, and the new claims waiting to be sent. New claims and their images get their
	/// ids here.
	/// </summary>
	public class DrateRixDatabase
	{
		/// <summary>
		/// These are the tables created, or dropped on reset. A model stored here must be listed,
		/// or it gets no table.
		/// </summary>
		private static readonly Type[] Tables =
		{
			typeof(Profile), typeof(Configuration), typeof(Office), typeof(Phone), typeof(Alert), typeof(Policy), typeof(PolicyRisk),
			typeof(Receipt), typeof(Claim), typeof(Request), typeof(NewClaim), typeof(NewClaimImage), typeof(StoredProducts)
		};

		/// <summary>
		/// The last products read, kept as their JSON: their sub-products and actions fit no table.
		/// </summary>
		class StoredProducts
		{
			/// <summary>
			/// Id stays 0 for the only row, so the OR REPLACE insert in Replace always keeps a
			/// single row.
			/// </summary>
			[PrimaryKey]
			public int Id { get; set; }
			public string Json { get; set; }
		}

		private readonly SQLiteAsyncConnection _connection;

		#region Constructors

		public DrateRixDatabase()
		{
			_connection = DependencyService.Get<ISQLiteService>().GetConnection();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// DeleteAll and InsertAll share one transaction, so an insert that throws rolls back the
		/// delete and the old rows stay. An empty list leaves the table empty.
		/// </summary>
		private Task Replace<T>(IEnumerable<T> items)
		{
			return _connection.RunInTransactionAsync(db =>
			{
				db.DeleteAll<T>();
				// The false stops InsertAll from opening its own transaction inside the running
				// one. OR REPLACE lets a duplicate key in the list overwrite the earlier row, so
				// the last one wins.
				db.InsertAll(items, "OR REPLACE", false);
			});
		}

		#endregion

		/// <summary>
		/// Creates the tables; with reset, drops them first, so a new user starts from an empty store.
		/// </summary>
		public async Task CreateDatabaseAsync(bool reset)
		{
			if (reset)
			{
				foreach (var table in Tables)
				{
					// GetMappingAsync gives the mapping that DropTableAsync needs for a type known
					// only at run time.
					await _connection.DropTableAsync(await _connection.GetMappingAsync(table));
				}
			}
			// Tables that already exist are kept and missing ones are added.
			await _connection.CreateTablesAsync(CreateFlags.None, Tables);
		}

		#region Profile and Configuration

		public Task<Profile> GetProfileAsync()
		{
			return _connection.Table<Profile>().FirstOrDefaultAsync();
		}

		public Task SaveProfileAsync(Profile profile)
		{
			// Replace keeps only this profile, so at most one row exists for GetProfileAsync to
			// read.
			return Replace(new[] { profile });
		}

		public Task<Configuration> GetConfigurationAsync()
		{
			return _connection.Table<Configuration>().FirstOrDefaultAsync();
		}

		public Task SaveConfigurationAsync(Configuration configuration)
		{
			return Replace(new[] { configuration });
		}

		#endregion

		#region Offices, Phones and Products

		public Task<List<Office>> GetOfficesAsync()
		{
			return _connection.Table<Office>().ToListAsync();
		}

		public Task RefreshOfficesAsync(IEnumerable<Office> offices)
		{
			return Replace(offices);
		}

		public Task<List<Phone>> GetPhonesAsync()
		{
			return _connection.Table<Phone>().ToListAsync();
		}

		public Task RefreshPhonesAsync(IEnumerable<Phone> phones)
		{
			return Replace(phones);
		}

		public async Task<IEnumerable<Product>> GetProductsAsync()
		{
			var stored = await _connection.Table<StoredProducts>().FirstOrDefaultAsync();
			// When no row is stored, this returns an empty sequence, not null.
			return stored == null ? Enumerable.Empty<Product>() : JsonConvert.DeserializeObject<List<Product>>(stored.Json);
		}

		public Task RefreshProductsAsync(IEnumerable<Product> products)
		{
			return Replace(new[] { new StoredProducts { Json = JsonConvert.SerializeObject(products) } });
		}

		#endregion

		#region Alerts

		public Task<List<Alert>> GetAlertsAsync()
		{
			return _connection.Table<Alert>().ToListAsync();
		}

		/// <summary>
		/// Keeps the given alerts, each read if it was already read here, and returns them.
		/// </summary>
		public async Task<IEnumerable<Alert>> RefreshAlertsAsync(IEnumerable<Alert> alerts)
		{
			// Locally read ids are gathered before Replace below wipes the table.
			var readIds = (await GetAlertsAsync()).Where(x => x.Read).Select(x => x.Id).ToList();
			var merged = alerts.ToList();
			foreach (var alert in merged)
			{
				// A read flag is never cleared here. With stored read ids {3} and incoming alerts
				// 3 and 4 both unread, 3 is saved as read and 4 as unread.
				alert.Read = alert.Read || readIds.Contains(alert.Id);
			}
			await Replace(merged);
			return merged;
		}

		public Task SaveAlertAsync(Alert alert)
		{
			return _connection.InsertOrReplaceAsync(alert);
		}

		#endregion

		#region Policies, Receipts, Claims and Requests

		public Task<List<Policy>> GetPoliciesAsync()
		{
			return _connection.Table<Policy>().ToListAsync();
		}

		public Task RefreshPoliciesAsync(IEnumerable<Policy> policies)
		{
			return Replace(policies);
		}

		public Task<List<PolicyRisk>> GetPolicyRisksAsync(string policyId)
		{
			return _connection.Table<PolicyRisk>().Where(x => x.PolicyId == policyId).ToListAsync();
		}

		public Task RefreshPolicyRisksAsync(string policyId, IEnumerable<PolicyRisk> risks)
		{
			return _connection.RunInTransactionAsync(db =>
			{
				// Only this policy's risks are dropped, so other policies' cached risks stay.
				db.Table<PolicyRisk>().Delete(x => x.PolicyId == policyId);
				foreach (var risk in risks)
				{
					// The id is stamped on each risk so that GetPolicyRisksAsync can find them by
					// policy.
					risk.PolicyId = policyId;
				}
				db.InsertAll(risks, "OR REPLACE", false);
			});
		}

		public Task<List<Receipt>> GetReceiptsAsync()
		{
			return _connection.Table<Receipt>().ToListAsync();
		}

		public Task RefreshReceiptsAsync(IEnumerable<Receipt> receipts)
		{
			return Replace(receipts);
		}

		public Task<List<Claim>> GetClaimsAsync()
		{
			return _connection.Table<Claim>().ToListAsync();
		}

		public Task RefreshClaimsAsync(IEnumerable<Claim> claims)
		{
			return Replace(claims);
		}

		public Task<List<Request>> GetRequestsAsync(bool onlyPending)
		{
			var query = _connection.Table<Request>();
			if (onlyPending)
			{
				query = query.Where(x => x.Status == RequestStatus.Pending);
			}
			return query.ToListAsync();
		}

		public Task RefreshRequestsAsync(IEnumerable<Request> requests)
		{
			return Replace(requests);
		}

		#endregion

		#region New claims

		public async Task<int> SaveNewClaimAsync(NewClaim newClaim)
		{
			if (newClaim.Id == 0)
			{
				// The next id is one past the highest stored: none gives 1, and a highest of 7
				// gives 8. A claim with a nonzero Id keeps it and overwrites that row.
				var last = await _connection.Table<NewClaim>().OrderByDescending(x => x.Id).FirstOrDefaultAsync();
				newClaim.Id = (last == null ? 0 : last.Id) + 1;
			}
			await _connection.InsertOrReplaceAsync(newClaim);
			return newClaim.Id;
		}

		public async Task SaveNewClaimImagesAsync(int id, IEnumerable<string> damages, IEnumerable<string> environment, IEnumerable<string> report, IEnumerable<string> other)
		{
			var last = await _connection.Table<NewClaimImage>().OrderByDescending(x => x.Id).FirstOrDefaultAsync();
			// nextId starts at the highest stored image id, or 0, and is incremented before each
			// use. A highest of 4 and three names gives ids 5, 6 and 7.
			var nextId = last == null ? 0 : last.Id;
			// Ids follow this order: damages, then environment, report and other.
			var images = damages.Select(x => new NewClaimImage { Type = NewClaimImageType.Damages, Filename = x })
				.Concat(environment.Select(x => new NewClaimImage { Type = NewClaimImageType.Environment, Filename = x }))
				.Concat(report.Select(x => new NewClaimImage { Type = NewClaimImageType.Report, Filename = x }))
				.Concat(other.Select(x => new NewClaimImage { Type = NewClaimImageType.Other, Filename = x }))
				.ToList();
			foreach (var image in images)
			{
				image.Id = ++nextId;
				image.NewClaimId = id;
			}
			// Guid is left unset here. SetImageGuidAsync fills it in per image later.
			await _connection.InsertAllAsync(images);
		}

		public Task<NewClaim> GetNewClaimAsync(int id)
		{
			return _connection.FindAsync<NewClaim>(id);
		}

		public Task<List<NewClaim>> GetNewClaimsAsync()
		{
			return _connection.Table<NewClaim>().ToListAsync();
		}

		public Task<List<NewClaimImage>> GetNewClaimImagesAsync(int newClaimId)
		{
			return _connection.Table<NewClaimImage>().Where(x => x.NewClaimId == newClaimId).ToListAsync();
		}

		public Task SetImageGuidAsync(int imageId, string guid)
		{
			// Only the Guid column changes, and the rest of the row stays as stored.
			return _connection.ExecuteAsync("UPDATE NewClaimImage SET Guid = ? WHERE Id = ?", guid, imageId);
		}

		public Task DeleteNewClaimImagesAsync(int id)
		{
			return _connection.Table<NewClaimImage>().DeleteAsync(x => x.NewClaimId == id);
		}

		public Task DeleteNewClaimAsync(int id)
		{
			// Only the claim row is deleted. Its images go through DeleteNewClaimImagesAsync.
			return _connection.DeleteAsync<NewClaim>(id);
		}

		#endregion
	}
}
