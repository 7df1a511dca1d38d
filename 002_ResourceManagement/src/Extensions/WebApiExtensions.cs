/*
 * Posts a request object as JSON to the service and turns the JSON reply into a response object.
 * The URL is the configured base plus apiMethod, and the call carries the app's bearer token.
 */
namespace ResourceManagement.Extensions
{
	using System;
	using System.Net.Http;
	using System.Threading.Tasks;
	using Newtonsoft.Json;

	public static class WebApiExtensions
	{
		// The client can send a request through HttpClient and if successful deserializes the
		// JSON in the response into an object
		public static Task<TResponse> PostAsync<TRequest, TResponse>(this TRequest request, string apiMethod)
			where TRequest : new()
			where TResponse : new()
		{
			TResponse resp = default(TResponse);
			if (request != null && !String.IsNullOrEmpty(apiMethod))
			{
				var httpContentSjson = new StringContent(JsonConvert.SerializeObject(request));
				httpContentSjson.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

				var client = new HttpClient();
				client.DefaultRequestHeaders.Add("Authorization", "Bearer " + App.Token);
				var url = Constants.ServiceBaseUrl + apiMethod;
				// The task yields default(TResponse) when the request is null, apiMethod is empty,
				// the status is not a success or the body is empty; otherwise it holds the
				// deserialized body.
				return client.PostAsync(url, httpContentSjson).Then(t =>
				{
					if (t != null && t.IsSuccessStatusCode)
					{
						return t.Content.ReadAsStringAsync().Then(ta =>
						{
							if (!String.IsNullOrEmpty(ta))
							{
								resp = JsonConvert.DeserializeObject<TResponse>(ta);
								return Task.FromResult(resp);
							}

							return Task.FromResult(resp);
						});
					}

					return Task.FromResult(resp);
				});
			}

			return Task.FromResult(resp);
		}
	}
}
