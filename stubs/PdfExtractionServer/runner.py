# Runner of the PDF extraction stand-in (stubs/PdfExtractionServer): runs one generated statement
# parser (def extract(pdf_bytes) -> ExtractionResult) and writes its result as JSON. The script finds
# what the extractor prompt promises it: pdfplumber, re, datetime, decimal, json, math, io,
# collections and the models ExtractionResult, StatementMetadata, ExtractedTransaction. Here
# pdfplumber is a small look-alike whose pages give the text and words PdfPig read from the posted
# PDF (pages.json, written by Program.cs); there are no tables.
# Usage: python3 runner.py WORKDIR (holding pages.json, script.py, document.pdf; result.json is written)
import collections
import datetime
import decimal
import io
import json
import math
import os
import re
import sys
import traceback
import types

work = sys.argv[1]
with open(os.path.join(work, "pages.json"), encoding="utf-8") as f:
    page_data = json.load(f)
with open(os.path.join(work, "script.py"), encoding="utf-8") as f:
    script = f.read()
with open(os.path.join(work, "document.pdf"), "rb") as f:
    pdf_bytes = f.read()


class Page:
    def __init__(self, number, data):
        self.page_number = number
        self.width = data["Width"]
        self.height = data["Height"]
        self._text = data["Text"]
        self._words = data["Words"]

    def extract_text(self, *args, **kwargs):
        return self._text

    def extract_words(self, *args, **kwargs):
        return [dict(w) for w in self._words]

    def extract_tables(self, *args, **kwargs):
        return []

    def extract_table(self, *args, **kwargs):
        return None


class PDF:
    def __init__(self):
        self.pages = [Page(i + 1, p) for i, p in enumerate(page_data)]
        self.metadata = {}

    def __enter__(self):
        return self

    def __exit__(self, *args):
        return False

    def close(self):
        pass


# Only the posted PDF is there to open, whatever the script passes.
pdfplumber = types.ModuleType("pdfplumber")
pdfplumber.open = lambda *args, **kwargs: PDF()
sys.modules["pdfplumber"] = pdfplumber


class Model:
    fields = {}

    def __init__(self, **kwargs):
        for name, default in self.fields.items():
            setattr(self, name, default() if callable(default) else default)
        for name, value in kwargs.items():
            setattr(self, name, value)


class StatementMetadata(Model):
    fields = dict(bank_name=None, account_number=None, account_type=None, statement_start_date=None,
                  statement_end_date=None, beginning_balance=None, ending_balance=None,
                  total_deposits=None, total_withdrawals=None, detected_sections=list)


class ExtractedTransaction(Model):
    fields = dict(row_number=0, date=None, description="", amount=decimal.Decimal("0"), balance=None,
                  reference=None, category=None, transaction_type="unknown", raw_text=None,
                  confidence=1.0, section_name=None)


class ExtractionResult(Model):
    fields = dict(success=False, extractor_used="", confidence=0.0, metadata=StatementMetadata,
                  transactions=list, sections=list, error_message=None, processing_time_ms=0)


models = types.ModuleType("models")
models.ExtractionResult = ExtractionResult
models.StatementMetadata = StatementMetadata
models.ExtractedTransaction = ExtractedTransaction
sys.modules["models"] = models

NUMBERS = {"confidence": float, "processing_time_ms": int, "row_number": int}


def plain(value, key=None):
    if key in NUMBERS and value is not None:
        return NUMBERS[key](value)
    if isinstance(value, (datetime.date, datetime.datetime)):
        return value.strftime("%Y-%m-%d")
    if isinstance(value, decimal.Decimal):
        return str(value)
    if isinstance(value, Model):
        return {k: plain(v, k) for k, v in vars(value).items()}
    if isinstance(value, dict):
        return {k: plain(v, k) for k, v in value.items()}
    if isinstance(value, (list, tuple)):
        return [plain(v) for v in value]
    return value


namespace = {
    "__name__": "parser", "pdfplumber": pdfplumber, "re": re, "datetime": datetime, "decimal": decimal,
    "Decimal": decimal.Decimal, "json": json, "math": math, "io": io, "collections": collections,
    "ExtractionResult": ExtractionResult, "StatementMetadata": StatementMetadata,
    "ExtractedTransaction": ExtractedTransaction,
}
try:
    exec(compile(script, "parser.py", "exec"), namespace)
    if "extract" not in namespace:
        raise NameError("the script defines no extract(pdf_bytes) function")
    result = namespace["extract"](pdf_bytes)
    if isinstance(result, dict):
        result = ExtractionResult(**result)
    if not isinstance(result, ExtractionResult):
        raise TypeError("extract() returned %s, not an ExtractionResult" % type(result).__name__)
    output = plain(result)
    for number, transaction in enumerate(output.get("transactions") or [], start=1):
        if not transaction.get("row_number"):
            transaction["row_number"] = number
except Exception:
    output = {"success": False, "extractor_used": "custom", "confidence": 0.0, "metadata": {}, "transactions": [],
              "error_message": "Error: " + traceback.format_exc(limit=4)}

with open(os.path.join(work, "result.json"), "w", encoding="utf-8") as f:
    json.dump(output, f)
