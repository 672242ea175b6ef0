namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// The glyph names of the predefined simple-font encodings, indexed by character code
    /// (null where a code has no glyph).
    /// </summary>
    internal static partial class EncodingTables
    {
        /// <summary>
        /// StandardEncoding: glyph names by code.
        /// </summary>
        public static readonly string[] Standard = new string[]
        {
            /*   0 */ null, null, null, null, null, null, null, null,
            /*   8 */ null, null, null, null, null, null, null, null,
            /*  16 */ null, null, null, null, null, null, null, null,
            /*  24 */ null, null, null, null, null, null, null, null,
            /*  32 */ "space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quoteright",
            /*  40 */ "parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
            /*  48 */ "zero", "one", "two", "three", "four", "five", "six", "seven",
            /*  56 */ "eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
            /*  64 */ "at", "A", "B", "C", "D", "E", "F", "G",
            /*  72 */ "H", "I", "J", "K", "L", "M", "N", "O",
            /*  80 */ "P", "Q", "R", "S", "T", "U", "V", "W",
            /*  88 */ "X", "Y", "Z", "bracketleft", "backslash", "bracketright", "asciicircum", "underscore",
            /*  96 */ "quoteleft", "a", "b", "c", "d", "e", "f", "g",
            /* 104 */ "h", "i", "j", "k", "l", "m", "n", "o",
            /* 112 */ "p", "q", "r", "s", "t", "u", "v", "w",
            /* 120 */ "x", "y", "z", "braceleft", "bar", "braceright", "asciitilde", null,
            /* 128 */ null, null, null, null, null, null, null, null,
            /* 136 */ null, null, null, null, null, null, null, null,
            /* 144 */ null, null, null, null, null, null, null, null,
            /* 152 */ null, null, null, null, null, null, null, null,
            /* 160 */ null, "exclamdown", "cent", "sterling", "fraction", "yen", "florin", "section",
            /* 168 */ "currency", "quotesingle", "quotedblleft", "guillemotleft", "guilsinglleft", "guilsinglright", "fi", "fl",
            /* 176 */ null, "endash", "dagger", "daggerdbl", "periodcentered", null, "paragraph", "bullet",
            /* 184 */ "quotesinglbase", "quotedblbase", "quotedblright", "guillemotright", "ellipsis", "perthousand", null, "questiondown",
            /* 192 */ null, "grave", "acute", "circumflex", "tilde", "macron", "breve", "dotaccent",
            /* 200 */ "dieresis", null, "ring", "cedilla", null, "hungarumlaut", "ogonek", "caron",
            /* 208 */ "emdash", null, null, null, null, null, null, null,
            /* 216 */ null, null, null, null, null, null, null, null,
            /* 224 */ null, "AE", null, "ordfeminine", null, null, null, null,
            /* 232 */ "Lslash", "Oslash", "OE", "ordmasculine", null, null, null, null,
            /* 240 */ null, "ae", null, null, null, "dotlessi", null, null,
            /* 248 */ "lslash", "oslash", "oe", "germandbls", null, null, null, null,
        };

        /// <summary>
        /// WinAnsiEncoding (Windows code page 1252): glyph names by code.
        /// </summary>
        public static readonly string[] WinAnsi = new string[]
        {
            /*   0 */ null, null, null, null, null, null, null, null,
            /*   8 */ null, null, null, null, null, null, null, null,
            /*  16 */ null, null, null, null, null, null, null, null,
            /*  24 */ null, null, null, null, null, null, null, null,
            /*  32 */ "space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quotesingle",
            /*  40 */ "parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
            /*  48 */ "zero", "one", "two", "three", "four", "five", "six", "seven",
            /*  56 */ "eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
            /*  64 */ "at", "A", "B", "C", "D", "E", "F", "G",
            /*  72 */ "H", "I", "J", "K", "L", "M", "N", "O",
            /*  80 */ "P", "Q", "R", "S", "T", "U", "V", "W",
            /*  88 */ "X", "Y", "Z", "bracketleft", "backslash", "bracketright", "asciicircum", "underscore",
            /*  96 */ "grave", "a", "b", "c", "d", "e", "f", "g",
            /* 104 */ "h", "i", "j", "k", "l", "m", "n", "o",
            /* 112 */ "p", "q", "r", "s", "t", "u", "v", "w",
            /* 120 */ "x", "y", "z", "braceleft", "bar", "braceright", "asciitilde", null,
            /* 128 */ "Euro", null, "quotesinglbase", "florin", "quotedblbase", "ellipsis", "dagger", "daggerdbl",
            /* 136 */ "circumflex", "perthousand", "Scaron", "guilsinglleft", "OE", null, "Zcaron", null,
            /* 144 */ null, "quoteleft", "quoteright", "quotedblleft", "quotedblright", "bullet", "endash", "emdash",
            /* 152 */ "tilde", "trademark", "scaron", "guilsinglright", "oe", null, "zcaron", "Ydieresis",
            /* 160 */ "space", "exclamdown", "cent", "sterling", "currency", "yen", "brokenbar", "section",
            /* 168 */ "dieresis", "copyright", "ordfeminine", "guillemotleft", "logicalnot", "hyphen", "registered", "macron",
            /* 176 */ "degree", "plusminus", "twosuperior", "threesuperior", "acute", "mu", "paragraph", "periodcentered",
            /* 184 */ "cedilla", "onesuperior", "ordmasculine", "guillemotright", "onequarter", "onehalf", "threequarters", "questiondown",
            /* 192 */ "Agrave", "Aacute", "Acircumflex", "Atilde", "Adieresis", "Aring", "AE", "Ccedilla",
            /* 200 */ "Egrave", "Eacute", "Ecircumflex", "Edieresis", "Igrave", "Iacute", "Icircumflex", "Idieresis",
            /* 208 */ "Eth", "Ntilde", "Ograve", "Oacute", "Ocircumflex", "Otilde", "Odieresis", "multiply",
            /* 216 */ "Oslash", "Ugrave", "Uacute", "Ucircumflex", "Udieresis", "Yacute", "Thorn", "germandbls",
            /* 224 */ "agrave", "aacute", "acircumflex", "atilde", "adieresis", "aring", "ae", "ccedilla",
            /* 232 */ "egrave", "eacute", "ecircumflex", "edieresis", "igrave", "iacute", "icircumflex", "idieresis",
            /* 240 */ "eth", "ntilde", "ograve", "oacute", "ocircumflex", "otilde", "odieresis", "divide",
            /* 248 */ "oslash", "ugrave", "uacute", "ucircumflex", "udieresis", "yacute", "thorn", "ydieresis",
        };

        /// <summary>
        /// MacRomanEncoding: glyph names by code.
        /// </summary>
        public static readonly string[] MacRoman = new string[]
        {
            /*   0 */ null, null, null, null, null, null, null, null,
            /*   8 */ null, null, null, null, null, null, null, null,
            /*  16 */ null, null, null, null, null, null, null, null,
            /*  24 */ null, null, null, null, null, null, null, null,
            /*  32 */ "space", "exclam", "quotedbl", "numbersign", "dollar", "percent", "ampersand", "quotesingle",
            /*  40 */ "parenleft", "parenright", "asterisk", "plus", "comma", "hyphen", "period", "slash",
            /*  48 */ "zero", "one", "two", "three", "four", "five", "six", "seven",
            /*  56 */ "eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
            /*  64 */ "at", "A", "B", "C", "D", "E", "F", "G",
            /*  72 */ "H", "I", "J", "K", "L", "M", "N", "O",
            /*  80 */ "P", "Q", "R", "S", "T", "U", "V", "W",
            /*  88 */ "X", "Y", "Z", "bracketleft", "backslash", "bracketright", "asciicircum", "underscore",
            /*  96 */ "grave", "a", "b", "c", "d", "e", "f", "g",
            /* 104 */ "h", "i", "j", "k", "l", "m", "n", "o",
            /* 112 */ "p", "q", "r", "s", "t", "u", "v", "w",
            /* 120 */ "x", "y", "z", "braceleft", "bar", "braceright", "asciitilde", null,
            /* 128 */ "Adieresis", "Aring", "Ccedilla", "Eacute", "Ntilde", "Odieresis", "Udieresis", "aacute",
            /* 136 */ "agrave", "acircumflex", "adieresis", "atilde", "aring", "ccedilla", "eacute", "egrave",
            /* 144 */ "ecircumflex", "edieresis", "iacute", "igrave", "icircumflex", "idieresis", "ntilde", "oacute",
            /* 152 */ "ograve", "ocircumflex", "odieresis", "otilde", "uacute", "ugrave", "ucircumflex", "udieresis",
            /* 160 */ "dagger", "degree", "cent", "sterling", "section", "bullet", "paragraph", "germandbls",
            /* 168 */ "registered", "copyright", "trademark", "acute", "dieresis", "notequal", "AE", "Oslash",
            /* 176 */ "infinity", "plusminus", "lessequal", "greaterequal", "yen", "mu", "partialdiff", "summation",
            /* 184 */ "product", "pi", "integral", "ordfeminine", "ordmasculine", "Omega", "ae", "oslash",
            /* 192 */ "questiondown", "exclamdown", "logicalnot", "radical", "florin", "approxequal", "Delta", "guillemotleft",
            /* 200 */ "guillemotright", "ellipsis", "space", "Agrave", "Atilde", "Otilde", "OE", "oe",
            /* 208 */ "endash", "emdash", "quotedblleft", "quotedblright", "quoteleft", "quoteright", "divide", "lozenge",
            /* 216 */ "ydieresis", "Ydieresis", "fraction", "currency", "guilsinglleft", "guilsinglright", "fi", "fl",
            /* 224 */ "daggerdbl", "periodcentered", "quotesinglbase", "quotedblbase", "perthousand", "Acircumflex", "Ecircumflex", "Aacute",
            /* 232 */ "Edieresis", "Egrave", "Iacute", "Icircumflex", "Idieresis", "Igrave", "Oacute", "Ocircumflex",
            /* 240 */ "apple", "Ograve", "Uacute", "Ucircumflex", "Ugrave", "dotlessi", "circumflex", "tilde",
            /* 248 */ "macron", "breve", "dotaccent", "ring", "cedilla", "hungarumlaut", "ogonek", "caron",
        };

        /// <summary>
        /// The built-in encoding of the Symbol font.
        /// </summary>
        public static readonly string[] Symbol = new string[]
        {
            /*   0 */ null, null, null, null, null, null, null, null,
            /*   8 */ null, null, null, null, null, null, null, null,
            /*  16 */ null, null, null, null, null, null, null, null,
            /*  24 */ null, null, null, null, null, null, null, null,
            /*  32 */ "space", "exclam", "universal", "numbersign", "existential", "percent", "ampersand", "suchthat",
            /*  40 */ "parenleft", "parenright", "asteriskmath", "plus", "comma", "minus", "period", "slash",
            /*  48 */ "zero", "one", "two", "three", "four", "five", "six", "seven",
            /*  56 */ "eight", "nine", "colon", "semicolon", "less", "equal", "greater", "question",
            /*  64 */ "congruent", "Alpha", "Beta", "Chi", "Delta", "Epsilon", "Phi", "Gamma",
            /*  72 */ "Eta", "Iota", "theta1", "Kappa", "Lambda", "Mu", "Nu", "Omicron",
            /*  80 */ "Pi", "Theta", "Rho", "Sigma", "Tau", "Upsilon", "sigma1", "Omega",
            /*  88 */ "Xi", "Psi", "Zeta", "bracketleft", "therefore", "bracketright", "perpendicular", "underscore",
            /*  96 */ "radicalex", "alpha", "beta", "chi", "delta", "epsilon", "phi", "gamma",
            /* 104 */ "eta", "iota", "phi1", "kappa", "lambda", "mu", "nu", "omicron",
            /* 112 */ "pi", "theta", "rho", "sigma", "tau", "upsilon", "omega1", "omega",
            /* 120 */ "xi", "psi", "zeta", "braceleft", "bar", "braceright", "similar", null,
            /* 128 */ "apple", null, null, null, null, null, null, null,
            /* 136 */ null, null, null, null, null, null, null, null,
            /* 144 */ null, null, null, null, null, null, null, null,
            /* 152 */ null, null, null, null, null, null, null, null,
            /* 160 */ "Euro", "Upsilon1", "minute", "lessequal", "fraction", "infinity", "florin", "club",
            /* 168 */ "diamond", "heart", "spade", "arrowboth", "arrowleft", "arrowup", "arrowright", "arrowdown",
            /* 176 */ "degree", "plusminus", "second", "greaterequal", "multiply", "proportional", "partialdiff", "bullet",
            /* 184 */ "divide", "notequal", "equivalence", "approxequal", "ellipsis", "arrowvertex", "arrowhorizex", "carriagereturn",
            /* 192 */ "aleph", "Ifraktur", "Rfraktur", "weierstrass", "circlemultiply", "circleplus", "emptyset", "intersection",
            /* 200 */ "union", "propersuperset", "reflexsuperset", "notsubset", "propersubset", "reflexsubset", "element", "notelement",
            /* 208 */ "angle", "gradient", "registerserif", "copyrightserif", "trademarkserif", "product", "radical", "dotmath",
            /* 216 */ "logicalnot", "logicaland", "logicalor", "arrowdblboth", "arrowdblleft", "arrowdblup", "arrowdblright", "arrowdbldown",
            /* 224 */ "lozenge", "angleleft", "registersans", "copyrightsans", "trademarksans", "summation", "parenlefttp", "parenleftex",
            /* 232 */ "parenleftbt", "bracketlefttp", "bracketleftex", "bracketleftbt", "bracelefttp", "braceleftmid", "braceleftbt", "braceex",
            /* 240 */ null, "angleright", "integral", "integraltp", "integralex", "integralbt", "parenrighttp", "parenrightex",
            /* 248 */ "parenrightbt", "bracketrighttp", "bracketrightex", "bracketrightbt", "bracerighttp", "bracerightmid", "bracerightbt", null,
        };

        /// <summary>
        /// The built-in encoding of the ZapfDingbats font.
        /// </summary>
        public static readonly string[] ZapfDingbats = new string[]
        {
            /*   0 */ null, null, null, null, null, null, null, null,
            /*   8 */ null, null, null, null, null, null, null, null,
            /*  16 */ null, null, null, null, null, null, null, null,
            /*  24 */ null, null, null, null, null, null, null, null,
            /*  32 */ "space", "a1", "a2", "a202", "a3", "a4", "a5", "a119",
            /*  40 */ "a118", "a117", "a11", "a12", "a13", "a14", "a15", "a16",
            /*  48 */ "a105", "a17", "a18", "a19", "a20", "a21", "a22", "a23",
            /*  56 */ "a24", "a25", "a26", "a27", "a28", "a6", "a7", "a8",
            /*  64 */ "a9", "a10", "a29", "a30", "a31", "a32", "a33", "a34",
            /*  72 */ "a35", "a36", "a37", "a38", "a39", "a40", "a41", "a42",
            /*  80 */ "a43", "a44", "a45", "a46", "a47", "a48", "a49", "a50",
            /*  88 */ "a51", "a52", "a53", "a54", "a55", "a56", "a57", "a58",
            /*  96 */ "a59", "a60", "a61", "a62", "a63", "a64", "a65", "a66",
            /* 104 */ "a67", "a68", "a69", "a70", "a71", "a72", "a73", "a74",
            /* 112 */ "a203", "a75", "a204", "a76", "a77", "a78", "a79", "a81",
            /* 120 */ "a82", "a83", "a84", "a97", "a98", "a99", "a100", null,
            /* 128 */ "a89", "a90", "a93", "a94", "a91", "a92", "a205", "a85",
            /* 136 */ "a206", "a86", "a87", "a88", "a95", "a96", null, null,
            /* 144 */ null, null, null, null, null, null, null, null,
            /* 152 */ null, null, null, null, null, null, null, null,
            /* 160 */ null, "a101", "a102", "a103", "a104", "a106", "a107", "a108",
            /* 168 */ "a112", "a111", "a110", "a109", "a120", "a121", "a122", "a123",
            /* 176 */ "a124", "a125", "a126", "a127", "a128", "a129", "a130", "a131",
            /* 184 */ "a132", "a133", "a134", "a135", "a136", "a137", "a138", "a139",
            /* 192 */ "a140", "a141", "a142", "a143", "a144", "a145", "a146", "a147",
            /* 200 */ "a148", "a149", "a150", "a151", "a152", "a153", "a154", "a155",
            /* 208 */ "a156", "a157", "a158", "a159", "a160", "a161", "a163", "a164",
            /* 216 */ "a196", "a165", "a192", "a166", "a167", "a168", "a169", "a170",
            /* 224 */ "a171", "a172", "a173", "a162", "a174", "a175", "a176", "a177",
            /* 232 */ "a178", "a179", "a193", "a180", "a199", "a181", "a200", "a182",
            /* 240 */ null, "a201", "a183", "a184", "a197", "a185", "a194", "a198",
            /* 248 */ "a186", "a195", "a187", "a188", "a189", "a190", "a191", null,
        };
    }
}
