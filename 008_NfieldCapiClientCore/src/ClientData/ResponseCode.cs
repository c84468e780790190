/*
 * Serializable pair of a numeric response code and its description.
 */
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class ResponseCode
  {
      public int Code { get; set; }
      public String Description { get; set; }
  }
}
