/*
 * Serves the app's screens by choosing, call by call, between the local DrateRixDatabase and two
 * remote clients. DrateRixServices handles configured lists, alerts and device registration, and
 * BrokerageServices handles the rest. Most list reads follow one path: offline they read the
 * database, otherwise they fetch remotely and write the result back so an offline session can
 * reuse it. Before most brokerage calls, a pending MustRelogin flag on App.CurrentApp triggers a
 * fresh Login with the stored profile's credentials. Shared state such as the offline flag,
 * profile and reload markers lives on App.CurrentApp, not in this class.
 */
using DrateRix.Enums;
using DrateRix.Helpers;
using DrateRix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DrateRix.Data
{
	public class Services
	{
		/// <summary>
		/// Captured once at construction, so App.CurrentApp.Configuration must already be set when
		/// a Services is created; its ServicesUrl becomes the brokerage base address.
		/// </summary>
		private readonly Configuration _configuration;
		private readonly DrateRixDatabase _database;
		private readonly DrateRixServices _drateRixServices;
		private readonly BrokerageServices _brokerageServices;

		/// <summary>
		/// Platform implementations resolved through DependencyService; only the image-upload paths
		/// use them.
		/// </summary>
		private IFileService _fileService;
		private IImageService _imageService;

		#region Constructors

		public Services()
		{
			_configuration = App.CurrentApp.Configuration;
			_database = new DrateRixDatabase();
			// DrateRixServices keeps a static HttpClient, so every Services shares one client
			// whose base address was fixed by the first construction.
			_drateRixServices = new DrateRixServices(Constants.DrateRixServicesUrl);
			_brokerageServices = new BrokerageServices(_configuration.ServicesUrl);
			_fileService = DependencyService.Get<IFileService>();
			_imageService = DependencyService.Get<IImageService>();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Returns false for every entity, so a caller takes its cache branch only when it also
		/// tests App.CurrentApp.IsOffline and the app is offline.
		/// </summary>
		private bool IsCacheValid(string entity)
		{
			return false;
		}

		#endregion

		#region Cookie Methods

		public System.Net.CookieCollection GetCookies()
		{
			return _brokerageServices.GetCookies();
		}

		#endregion
		
		#region Profile Methods

		/// <summary>
		/// With no stored profile, the brokerage profile is fetched even offline and given
		/// defaults: current UI culture, no picture and every alert category on. With a stored copy
		/// while online, it always logs in again, flag or not, and overwrites only brokerage-owned
		/// fields, keeping local alert switches and picture. Offline, the stored copy is returned
		/// unchanged. Nothing is saved here; PostProfileAsync persists profiles.
		/// </summary>
		public async Task<Profile> GetProfile()
		{
			Profile profile = await _database.GetProfileAsync();
			if (profile == null)
			{
				if (App.CurrentApp.MustRelogin)
				{
					// The flag is cleared before Login is awaited, so if Login throws, the next
					// call will not try the login again.
					App.CurrentApp.MustRelogin = false;
					await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
				}

				//Only reading Brokerage fields.
				profile = await _brokerageServices.GetProfileAsync();
				profile.Language = Resources.AppResources.Culture.Name;
				profile.PictureGuid = null;
				profile.ManagementAlerts = true;
				profile.ExpirationAlerts = true;
				profile.ClaimsAlerts = true;
				profile.RecommendationsAlerts = true;
				profile.GenericAlerts = true;
			}
			else if (!App.CurrentApp.IsOffline)
			{
				//Relogin.
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);

				//Updating Brokerage fields.
				var brokerageProfile = await _brokerageServices.GetProfileAsync();
				profile.Name = brokerageProfile.Name;
				profile.Surname1 = brokerageProfile.Surname1;
				profile.Surname2 = brokerageProfile.Surname2;
				profile.Email = brokerageProfile.Email;
				// A missing brokerage language falls back to the name of the current resource
				// culture.
				profile.Language = brokerageProfile.Language ?? Resources.AppResources.Culture.Name;
				profile.Id = brokerageProfile.Id;
			}
			return profile;
		}
		
		#endregion

		#region Offices, Phones and Products Methods

		/// <summary>
		/// Configuration.GetOfficesFromBrokerage picks the remote source: the brokerage, with a
		/// login first when flagged, or the DrateRix API keyed by company code, which needs no
		/// login. A failed DrateRix call yields an empty sequence rather than null, so it still
		/// reaches RefreshOfficesAsync; only a null result skips the refresh.
		/// </summary>
		public async Task<IEnumerable<Office>> GetOfficesAsync()
		{
			IEnumerable<Office> offices;
			if (IsCacheValid("Offices") || App.CurrentApp.IsOffline)
			{
				offices = await _database.GetOfficesAsync();
			}
			else
			{
				if (_configuration.GetOfficesFromBrokerage)
				{
					if (App.CurrentApp.MustRelogin)
					{
						App.CurrentApp.MustRelogin = false;
						await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
					}

					offices = await _brokerageServices.GetOfficesAsync();
				}
				else
				{
					offices = await _drateRixServices.GetOfficesAsync(_configuration.CompanyCode);
				}

				if (offices != null)
				{
					await _database.RefreshOfficesAsync(offices);
				}
			}
			return offices;
		}

		/// <summary>
		/// Same source selection and caching as GetOfficesAsync, driven by
		/// Configuration.GetPhonesFromBrokerage.
		/// </summary>
		public async Task<IEnumerable<Phone>> GetPhonesAsync()
		{
			IEnumerable<Phone> phones;
			if (IsCacheValid("Phones") || App.CurrentApp.IsOffline)
			{
				phones = await _database.GetPhonesAsync();
			}
			else
			{
				if (_configuration.GetPhonesFromBrokerage)
				{
					if (App.CurrentApp.MustRelogin)
					{
						App.CurrentApp.MustRelogin = false;
						await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
					}

					phones = await _brokerageServices.GetPhonesAsync();
				}
				else
				{
					phones = await _drateRixServices.GetPhonesAsync(_configuration.CompanyCode);
				}

				if (phones != null)
				{
					await _database.RefreshPhonesAsync(phones);
				}
			}
			return phones;
		}

		/// <summary>
		/// Same source selection and caching as GetOfficesAsync, driven by
		/// Configuration.GetProductsFromBrokerage.
		/// </summary>
		public async Task<IEnumerable<Product>> GetProductsAsync()
		{
			IEnumerable<Product> products;
			if (IsCacheValid("Products") || App.CurrentApp.IsOffline)
			{
				products = await _database.GetProductsAsync();
			}
			else
			{
				if (_configuration.GetProductsFromBrokerage)
				{
					if (App.CurrentApp.MustRelogin)
					{
						App.CurrentApp.MustRelogin = false;
						await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
					}

					products = await _brokerageServices.GetProductsAsync();
				}
				else
				{
					products = await _drateRixServices.GetProductsAsync(_configuration.CompanyCode);
				}

				if (products != null)
				{
					await _database.RefreshProductsAsync(products);
				}
			}
			return products;
		}

		#endregion

		#region Alerts Methods

		/// <summary>
		/// Alerts always come from the DrateRix API with the profile's company, username and
		/// password, so no brokerage login is needed. Online, the method returns the sequence
		/// produced by RefreshAlertsAsync, not the raw remote list.
		/// </summary>
		public async Task<IEnumerable<Alert>> GetAlertsAsync()
		{
			IEnumerable<Alert> alerts;
			if (IsCacheValid("Alerts") || App.CurrentApp.IsOffline)
			{
				alerts = await _database.GetAlertsAsync();
			}
			else
			{
				var profile = App.CurrentApp.Profile;

				//Reading from DrateRix services.
				alerts = await _drateRixServices.GetAlertsAsync(profile.Company, profile.Username, profile.Password);

				if (alerts != null)
				{
					//Check if the record is new and add it to the local database.
					alerts = await _database.RefreshAlertsAsync(alerts);
				}
			}
			return alerts;
		}

		/// <summary>
		/// Uses the current profile's credentials; the reply is ignored and nothing is written
		/// locally.
		/// </summary>
		public async Task ResetAlertsCountAsync()
		{
			var profile = App.CurrentApp.Profile;
			await _drateRixServices.ResetAlertsCountAsync(profile.Company, profile.Username, profile.Password);
		}

		#endregion

		#region Policies Methods

		/// <summary>
		/// Offline, every cached policy is returned; buscar, tomador and
		/// conLimiteRegistrosEnPeticion are not applied, as the database read takes no filters.
		/// </summary>
		public async Task<IEnumerable<Policy>> GetPendingPoliciesAsync(string buscar, string tomador, bool conLimiteRegistrosEnPeticion)
		{
			IEnumerable<Policy> policies;
			if (IsCacheValid("PendingPolicies") || App.CurrentApp.IsOffline)
			{
				policies = await _database.GetPoliciesAsync();
			}
			else
			{
				if (App.CurrentApp.MustRelogin)
				{
					App.CurrentApp.MustRelogin = false;
					await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
				}

				policies = await _brokerageServices.GetPendingPoliciesAsync(buscar, tomador, conLimiteRegistrosEnPeticion);

				if (policies != null)
				{
					//Check if the record is new and add it to the local database.
					await _database.RefreshPoliciesAsync(policies);
				}
			}
			return policies;
		}

		/// <summary>
		/// Always reads from the brokerage, with no offline or cached fallback.
		/// </summary>
		public async Task<Policy> GetPolicyAsync(string policyId)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}
			return await _brokerageServices.GetPolicyAsync(policyId);
		}
		
		/// <summary>
		/// Skips IsCacheValid and tests only IsOffline; cached risks are written and read per
		/// policyId.
		/// </summary>
		public async Task<IEnumerable<PolicyRisk>> GetPolicyRisksAsync(string policyId)
		{
			IEnumerable<PolicyRisk> policyRisks;
			if (App.CurrentApp.IsOffline)
			{
				policyRisks = await _database.GetPolicyRisksAsync(policyId);
			}
			else
			{
				if (App.CurrentApp.MustRelogin)
				{
					App.CurrentApp.MustRelogin = false;
					await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
				}

				policyRisks = await _brokerageServices.GetPolicyRisksAsync(policyId);

				if (policyRisks != null)
				{
					//Check if the record is new and add it to the local database.
					await _database.RefreshPolicyRisksAsync(policyId, policyRisks);
				}
			}
			return policyRisks;
		}

		/// <summary>
		/// Always remote, like GetPolicyAsync; coverages are never cached.
		/// </summary>
		public async Task<IEnumerable<PolicyRiskCoverage>> GetPolicyRiskCoveragesAsync(string policyRiskId)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			return await _brokerageServices.GetPolicyRiskCoveragesAsync(policyRiskId);
		}

		#endregion

		#region Receipts Methods

		/// <summary>
		/// IsOffline is not tested and IsCacheValid is always false, so pending receipts come from
		/// the brokerage even offline; the database is only written here.
		/// </summary>
		public async Task<IEnumerable<Receipt>> GetPendingReceiptsAsync()
		{
			IEnumerable<Receipt> receipts;
			if (IsCacheValid("PendingReceipts"))
			{
				receipts = await _database.GetReceiptsAsync();
			}
			else
			{
				if (App.CurrentApp.MustRelogin)
				{
					App.CurrentApp.MustRelogin = false;
					await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
				}

				receipts = await _brokerageServices.GetPendingReceiptsAsync();

				if (receipts != null)
				{
					await _database.RefreshReceiptsAsync(receipts);
				}
			}
			return receipts;
		}

		/// <summary>
		/// Always remote; receipts of a single policy are not cached.
		/// </summary>
		public async Task<IEnumerable<Receipt>> GetReceiptsFromPolicyAsync(string policyId)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			return await _brokerageServices.GetReceiptsFromPolicyAsync(policyId);
		}

		public async Task<Receipt> GetReceiptAsync(string receiptId)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			return await _brokerageServices.GetReceiptAsync(receiptId);
		}

		#endregion

		#region Claims Methods
		
		/// <summary>
		/// Like GetPendingReceiptsAsync, there is no offline branch, so the claims cache is
		/// refreshed but never read.
		/// </summary>
		public async Task<IEnumerable<Claim>> GetOpenedClaimsAsync()
		{
			IEnumerable<Claim> claims;
			if (IsCacheValid("OpenedClaims"))
			{
				claims = await _database.GetClaimsAsync();
			}
			else
			{
				if (App.CurrentApp.MustRelogin)
				{
					App.CurrentApp.MustRelogin = false;
					await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
				}

				claims = await _brokerageServices.GetOpenedClaimsAsync();

				if (claims != null)
				{
					await _database.RefreshClaimsAsync(claims);
				}
			}
			return claims;
		}

		/// <summary>
		/// Always remote; claims of a single policy are not cached.
		/// </summary>
		public async Task<IEnumerable<Claim>> GetClaimsFromPolicyAsync(string policyId)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			return await _brokerageServices.GetClaimsFromPolicyAsync(policyId);
		}

		public async Task<Claim> GetClaimAsync(string claimId)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			return await _brokerageServices.GetClaimAsync(claimId);
		}
		
		#endregion

		#region Requests Methods

		public async Task<IEnumerable<Request>> GetRequestsAsync(bool onlyPending = false)
		{
			// Revisa si hay que recargar el servicio. (Posiblemente se recarga desde una pantalla igual el usuario fuerza la recarga des de la pantalla de cambios)
			bool reload = (App.CurrentApp.MustReloadRequestCounter) || App.CurrentApp.DateTimeReloadRequestCounter == null || App.CurrentApp.DateTimeReloadRequestCounter.Value.AddSeconds(60) < DateTime.Now;

			IEnumerable<Request> requests;
			// Remote fetches happen only online with a reload due. For example, after a reload at
			// 10:00:00, a call at 10:00:45 tests 10:01:00 < 10:00:45, gets false and reads the
			// database; at 10:01:05 it reloads.
			if (IsCacheValid("Requests") || App.CurrentApp.IsOffline || reload == false)
			{
				requests = await _database.GetRequestsAsync(onlyPending);
			}
			else
			{
				if (App.CurrentApp.MustRelogin)
				{
					App.CurrentApp.MustRelogin = false;
					await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
				}

				requests = await _brokerageServices.GetRequestsAsync(onlyPending);

				if (requests != null && !onlyPending)
				{
					await _database.RefreshRequestsAsync(requests);
				}

				// With onlyPending, the filtered list is returned but not stored. A second,
				// unfiltered fetch refreshes the cache, so the table holds every request and later
				// cached reads can apply onlyPending themselves.
				if (onlyPending)
				{
					var allRequests = await _brokerageServices.GetRequestsAsync();

					if (allRequests != null)
					{
						await _database.RefreshRequestsAsync(allRequests);
					}
				}

				// The flag and timestamp are reset even when the remote call returned null, which
				// starts a new 60-second window.
				App.CurrentApp.MustReloadRequestCounter = false;
				App.CurrentApp.DateTimeReloadRequestCounter = DateTime.Now;
			}
			return requests;
		}

		/// <summary>
		/// The request is sent only when a configuration exists with IsVisibleRequestsActive set;
		/// otherwise the call returns without sending. The configuration is read fresh from
		/// App.CurrentApp rather than from the field captured at construction.
		/// </summary>
		public async Task PostChangeRequestAsync(Request request)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			var config = App.CurrentApp.Configuration;

			if (config != null)
			{
				if (config.IsVisibleRequestsActive)
				{
					await _brokerageServices.PostChangeRequestAsync(request);
				}
			}
		}

		public async Task PostProfileAsync(Profile profile)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			// The stored profile is read before SaveProfileAsync replaces it, so the brokerage
			// receives both the previous and the new profile.
			var profileDb = await _database.GetProfileAsync();

			var config = App.CurrentApp.Configuration;

			if (config != null)
			{
				if (config.IsVisibleRequestsActive)
				{
					await _brokerageServices.PostProfileAsync(profileDb, profile);
				}
			}
			// Saved locally whether or not the brokerage post was made.
			await _database.SaveProfileAsync(profile);
		}
		#endregion

		#region Image Methods

		public async Task<string> PostImageAsync(string filename)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			// The image is shrunk to fit 800 by 800 in a temporary file; if resizing fails, the
			// original file is uploaded instead.
			string tempFileName = _fileService.GetTempFileName();
			if (!_imageService.ResizeImage(filename, tempFileName, 800, 800))
			{
				tempFileName = filename;
			}

			//Upload to brokerage.
			var stream = _fileService.OpenStream(tempFileName);
			// The upload name comes from the original filename, cleaned of a doubled .jpg, not
			// from the temporary file.
			var resultGuid = await _brokerageServices.PostImageAsync(stream, CleanDoubleExtension(filename));
			_fileService.CloseStream(stream);

			//If a temporal file was created, delete it!
			if (tempFileName != filename)
			{
				// Only a temporary copy is deleted; the equality test keeps the caller's file when
				// resizing failed.
				_fileService.Delete(tempFileName);
			}
			return resultGuid;
		}

		/// <summary>
		/// Lower-cases the whole name, then collapses a doubled .jpg: "Photo.JPG.jpg" becomes
		/// "photo.jpg.jpg" and then "photo.jpg". Null or empty names are returned unchanged.
		/// </summary>
		private string CleanDoubleExtension(string fileName)
		{
			if (!string.IsNullOrEmpty(fileName))
			{
				return fileName.ToLower().Replace(".jpg.jpg", ".jpg");
			}
			return fileName;
		}

		#endregion

		#region Registration Methods

		/// <summary>
		/// Company comes from the configuration rather than the profile, and the profile Id is sent
		/// as the client code; the request goes to the DrateRix API.
		/// </summary>
		public async Task PostRegistrationAsync(string platform, string oldRegistrationId, string newRegistrationId)
		{
			var profile = App.CurrentApp.Profile;
			await _drateRixServices.PostRegistrationAsync(platform, oldRegistrationId, newRegistrationId, _configuration.CompanyCode, profile.Username, profile.Password, profile.Id, profile.Name, profile.Surname1, profile.Surname2);
		}

		#endregion

		#region NewClaims Methods

		/// <summary>
		/// Sends a locally saved new claim in three steps. Images are uploaded one by one at up to
		/// 1200 by 1200, and each returned guid is stored at once, so a retry after a failure skips
		/// images that already have one. Local records are deleted only after PostNewClaimAsync
		/// completes; if any earlier step throws, they remain for another attempt.
		/// </summary>
		public async Task SendNewClaimAsync(int id)
		{
			if (App.CurrentApp.MustRelogin)
			{
				App.CurrentApp.MustRelogin = false;
				await _brokerageServices.Login(App.CurrentApp.Profile.Company, App.CurrentApp.Profile.Username, App.CurrentApp.Profile.Password, App.CurrentApp.Profile.Language);
			}

			var newClaim = await _database.GetNewClaimAsync(id);
			var newClaimImages = await _database.GetNewClaimImagesAsync(newClaim.Id);

			//Step A: Uploading images!
			foreach (var image in newClaimImages)
			{
				if (string.IsNullOrEmpty(image.Guid)) //Not uploaded and work it.
				{
					string tempFileName = _fileService.GetTempFileName();
					if (!_imageService.ResizeImage(image.Filename, tempFileName, 1200, 1200))
					{
						tempFileName = image.Filename;
					}

					//Upload to brokerage.
					var stream = _fileService.OpenStream(tempFileName);
					var resultGuid = await _brokerageServices.PostImageAsync(stream, CleanDoubleExtension(image.Filename));
					_fileService.CloseStream(stream);

					//If a temporal file was created, delete it!
					if (tempFileName != image.Filename)
					{
						_fileService.Delete(tempFileName);
					}

					//Update image record with the finished guid.
					await _database.SetImageGuidAsync(image.Id, resultGuid);
				}
			}

			//Regenerate newClaimImages!
			newClaimImages = await _database.GetNewClaimImagesAsync(newClaim.Id);
			// Images are re-read so the guids written in step A are present. These LINQ queries
			// are deferred and run when PostNewClaimAsync enumerates them.
			var damagesGuids = newClaimImages.Where(x => x.Type == NewClaimImageType.Damages).Select(x => x.Guid);
			var environmentGuids = newClaimImages.Where(x => x.Type == NewClaimImageType.Environment).Select(x => x.Guid);
			var reportGuids = newClaimImages.Where(x => x.Type == NewClaimImageType.Report).Select(x => x.Guid);
			var otherGuids = newClaimImages.Where(x => x.Type == NewClaimImageType.Other).Select(x => x.Guid);

			//Step B: Uploading NewClaim to Brokerage!
			await _brokerageServices.PostNewClaimAsync(newClaim, damagesGuids, environmentGuids, reportGuids, otherGuids);

			//Step C: Cleaning DB!
			await _database.DeleteNewClaimImagesAsync(id);
			await _database.DeleteNewClaimAsync(id);
		}
		#endregion

		#region Limitaciones Login
		/// <summary>
		/// Needs no stored profile, since it neither checks MustRelogin nor reads
		/// App.CurrentApp.Profile.
		/// </summary>
		public async Task<LimitacionesLogin> GetLimitacionesLoginAsync(string culture, string company)
		{
			return await _brokerageServices.GetLimitacionesLogin(culture, company);
		}

		/// <summary>
		/// Returns the new claims saved locally; SendNewClaimAsync removes each one after sending
		/// it.
		/// </summary>
		public async Task<IEnumerable<NewClaim>> GetNewClaimsAsync()
		{
			return await _database.GetNewClaimsAsync();
		}
		#endregion
	}
}
