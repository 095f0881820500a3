// Namespaces that files import but take nothing from.
namespace EmailParserBackendApi.Services { }
namespace EmailParserBackendApi.Services.FileIO { }
namespace EmailParserBackendApi.Include { }
namespace EmailParserBackendApi.InternalServices.CredentialProvidersServices { }
namespace EmailParserBackendApi.Model.Conditions { }
namespace EmailParserBackendApi.Model.Sources.Inboxes { }
