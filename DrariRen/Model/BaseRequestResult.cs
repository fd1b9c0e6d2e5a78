/*
 * Base for API results: records the UTC time it was built, whether the HTTP call succeeded, and
 * the status code.
 */
using System;
using System.Net;

namespace DrariRen.Model;

public class BaseRequestResult
{
    public BaseRequestResult()
    {
        RequestDateTime = DateTime.UtcNow;
    }

    /// <summary>
    /// When this result was built.
    /// </summary>
    public DateTime RequestDateTime { get; set; }

    public bool IsSuccessful { get; set; }

    public HttpStatusCode StatusCode { get; set; }
}
