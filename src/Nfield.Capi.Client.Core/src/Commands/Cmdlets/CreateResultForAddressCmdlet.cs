/*
 * Starts a new interview result for an address and returns its id. A fresh GUID string becomes the
 * interview id. The result takes its survey, address and sampling point from the address
 * parameter, its domain and interviewer from the current user, and its intermediate flag from the
 * parameters. It is added to the interview results repository.
 */
using System;
using TordeRia;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Repositories;

    [CmdletDefinition("CreateResultForAddress")]
	internal sealed class CreateResultForAddressCmdlet : CmdletWithResultBase<string, Nfield.Capi.Client.Core.CmdletParameters.CreateResultForAddressParameters>
	{
		private readonly IInterviewResultsRepository _interviewResultsRepository;

		public CreateResultForAddressCmdlet(IInterviewResultsRepository interviewResultsRepository)
		{
			Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

			_interviewResultsRepository = interviewResultsRepository;
		}

		protected override string Execute(Nfield.Capi.Client.Core.CmdletParameters.CreateResultForAddressParameters parameters)
		{
			Ensure.ArgumentNotNull(parameters, "parameters");

			// Created on the client, so the id is known before anything is stored.
			var interviewId = Guid.NewGuid().ToString();
			// Reads CurrentUser.Current twice. It must be set before this cmdlet runs.
			_interviewResultsRepository.AddResult(new InterviewResult
			{
				SurveyId = parameters.Address.SurveyId,
				InterviewId = interviewId,
                DomainId = Nfield.Capi.Client.Core.ClientData.CurrentUser.Current.DomainId,
                InterviewerId = ClientData.CurrentUser.Current.InterviewerId,
				AddressId = parameters.Address.AddressId,
				SamplingPointId = parameters.Address.SamplingPointId,
				IsIntermediate = parameters.IsIntermediate
			});

			return interviewId;
		}
	}
}
