/*
 * Supported UI languages, numbered 0 to 6 in declaration order.
 */
namespace aldetor {
    public enum SupportedLanguages {
        EN = 0,
        DE = 1,
        FR = 2,
        IT = 3,
        ES_ES = 4,
        RU = 5,
        PT_BR = 6
    };
}
