/*
 * Provides one shared set of input validators, one field per kind, reached through the lazily
 * created Instance singleton. The fields are public and writable, so a caller that replaces one
 * changes it for every other user of Instance.
 */
using System;

namespace TorvaNia.Base.Services
{
    public class Validator
    {
        static object syncRoot = new Object();
        static Validator instance = null;

        public PinValidator Pin;
        public LoginValidator Login;
        public EmailValidator Email;
        public MultiEmailValidator MultiEmail;
        public SafeStringValidator SafeString;
        public SafeStringWithApostropheValidator SafeStringWithApostrophe;
        public PhoneNumberValidator PhoneNumber;
        public DateValidator Date;
        public ZipValidator ZipCode;
        public RxNumberValidator RxNumber;
        public IntegerValidator Integer;
        public AlphaNumericValidator AlphaNumeric;
        public HexColorValidator HexColor;
        public NameInputValidator NameInput;


        private Validator()
        {
            Pin = new PinValidator();
            Login = new LoginValidator();
            Email = new EmailValidator();
            MultiEmail = new MultiEmailValidator();
            SafeString = new SafeStringValidator();
            SafeStringWithApostrophe = new SafeStringWithApostropheValidator();
            PhoneNumber = new PhoneNumberValidator();
            Date = new DateValidator();
            ZipCode = new ZipValidator();
            RxNumber = new RxNumberValidator();
            Integer = new IntegerValidator();
            AlphaNumeric = new AlphaNumericValidator();
            HexColor = new HexColorValidator();
            NameInput = new NameInputValidator();
        }

        public static Validator Instance
        {
            get
            {
                // Checking before taking the lock keeps reads lock-free once the instance exists.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited, which would otherwise build a second
                        // set of validators.
                        if (instance == null)
                            instance = new Validator();
                    }
                }

                return instance;
            }
        }
    }

}
