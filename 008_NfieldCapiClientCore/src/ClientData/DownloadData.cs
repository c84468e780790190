/*
 * Serializable result of a download check that bundles the template list, a
 * default-template-changed flag and per-survey media file lists.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class DownloadData
  {
      public bool HasDefaultTemplateChanged { get; set; }
    public IEnumerable<TemplateInfo> TemplateList { get; set; }
    public IEnumerable<SurveyMediaFiles> SurveysList { get; set; }
  }
}
