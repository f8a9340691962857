// Stand-in for Standard.Licensing (not served here): fluent licence validation (expiry, signature, custom checks) and its failure types.
using System;
using System.Collections.Generic;

namespace Standard.Licensing.Validation
{
    /// <summary>One reason why a licence is not valid.</summary>
    public interface IValidationFailure
    {
        string Message { get; set; }
        string HowToResolve { get; set; }
    }

    /// <summary>Failure given by the caller for its own checks (AssertThat).</summary>
    public class GeneralValidationFailure : IValidationFailure
    {
        public string Message { get; set; }
        public string HowToResolve { get; set; }
    }

    /// <summary>The licence's expiration date has passed.</summary>
    public class LicenseExpiredValidationFailure : IValidationFailure
    {
        public string Message { get; set; } = "Die Lizenz ist abgelaufen.";
        public string HowToResolve { get; set; } = "Bitte eine neue Lizenz anfordern.";
    }

    /// <summary>The licence's signature is missing, wrong, or cannot be checked with the public key.</summary>
    public class InvalidSignatureValidationFailure : IValidationFailure
    {
        public string Message { get; set; } = "Die Signatur der Lizenz ist ungültig.";
        public string HowToResolve { get; set; } = "Die Lizenzdatei wurde verändert oder ist beschädigt. Bitte die unveränderte Lizenzdatei verwenden.";
    }

    /// <summary>Start of the chain: add a validator.</summary>
    public interface IStartValidationChain
    {
        IValidationChain ExpirationDate();
        IValidationChain Signature(string publicKey);
        IValidationChain AssertThat(Predicate<License> predicate, IValidationFailure failure);
    }

    /// <summary>After a validator: continue the chain or run it.</summary>
    public interface ICompleteValidationChain
    {
        IStartValidationChain And();
        IEnumerable<IValidationFailure> AssertValidLicense();
    }

    /// <summary>Right after a validator: optionally restrict that validator with a condition.</summary>
    public interface IValidationChain : ICompleteValidationChain
    {
        ICompleteValidationChain When(Predicate<License> condition);
    }

    public static class LicenseValidationExtensions
    {
        /// <summary>Starts a validation chain for the licence.</summary>
        public static IStartValidationChain Validate(this License license)
        {
            return new ValidationChain(license);
        }
    }

    internal class ValidationChain : IStartValidationChain, IValidationChain
    {
        private sealed class Validator
        {
            public Predicate<License> Check;
            public Func<IValidationFailure> Failure;
            public Predicate<License> Condition;
        }

        private readonly License _license;
        private readonly List<Validator> _validators = new List<Validator>();

        public ValidationChain(License license)
        {
            _license = license;
        }

        private IValidationChain Add(Predicate<License> check, Func<IValidationFailure> failure)
        {
            _validators.Add(new Validator { Check = check, Failure = failure });
            return this;
        }

        public IValidationChain ExpirationDate()
        {
            return Add(license => license.Expiration > DateTime.Now, () => new LicenseExpiredValidationFailure());
        }

        public IValidationChain Signature(string publicKey)
        {
            return Add(license => license.VerifySignature(publicKey), () => new InvalidSignatureValidationFailure());
        }

        public IValidationChain AssertThat(Predicate<License> predicate, IValidationFailure failure)
        {
            return Add(predicate, () => failure);
        }

        /// <summary>Applies only to the validator added right before.</summary>
        public ICompleteValidationChain When(Predicate<License> condition)
        {
            _validators[_validators.Count - 1].Condition = condition;
            return this;
        }

        public IStartValidationChain And()
        {
            return this;
        }

        public IEnumerable<IValidationFailure> AssertValidLicense()
        {
            var failures = new List<IValidationFailure>();
            foreach (var validator in _validators)
            {
                if (validator.Condition != null && !validator.Condition(_license))
                    continue;
                if (!validator.Check(_license))
                    failures.Add(validator.Failure());
            }
            return failures;
        }
    }
}
