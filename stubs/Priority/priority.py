"""Stand-in for the ERP (Priority) web service that Server's PriorityAPI calls.

Usage: python3 priority.py PORT DATA_FILE   (PRIORITY_SERVICE_URL = http://localhost:PORT/priority/)

Each call is a POST to /priority/<Procedure> with form fields (SerialNumber, ...). The answer is
plain text, one "Name=Value" line per field, ErrorNumber (0 = success) and ErrorMsg first.
DATA_FILE is JSON: {"robots": {"<serial>": {"Platform": "RS Robot", "Stolen": false, "Gps": "Yes", ...}}}.
Every answer is computed from that file; the updating procedures write it back.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

# GetRobotData's lines after ErrorNumber and ErrorMsg; Platform is line 19 (Check_robot_type_vs_priority).
ROBOT_DATA = ["SerialNumber", "PartName", "Model", "PRD", "MainboardSN", "MainboardVersion", "BatterySN",
              "SwVersion", "BLEVer", "DSSWVer", "DockingStation", "DSMACAddress", "SIMID", "IMEI",
              "Customer", "Country", "Date", "Platform"]
PART_INFO = ["Gps", "Gsm_region", "Backup_battery", "Brand_id", "Software_id"]
ROBOT_INFO = ["Robot", "PRD", "MainboardSN", "BatterySN", "Model", "SwVersion", "MainboardVersion", "Date", "Time",
              "Spare1", "Spare2", "Spare3", "Spare4", "Spare5", "BLEVer", "DSSWVer", "MonitorSWMain", "MonitorSWTest",
              "UISWMain", "UISWTest", "DockingStation", "DSMACAddress", "SIMID", "IMEI", "TestFailResult", "TestResult"]
STOLEN = ["SerialNumber", "Model", "Customer", "Stolen"]

data_file = sys.argv[2]


def lines(error, message, robot=None, names=()):
    return "\n".join(["ErrorNumber=%d" % error, "ErrorMsg=" + message] +
                     ["%s=%s" % (name, robot.get(name, "")) for name in names])


def answer(procedure, fields):
    with open(data_file) as f:
        data = json.load(f)
    serial = fields.get("SerialNumber", "")
    if not serial:
        return lines(220, "Parameter input is not valid")
    robot = data["robots"].get(serial)
    if robot is None:
        if procedure == "UpdateParameters":
            return "Replacement procedure was: Unsuccessful, No Data Found"
        return "No Data Found" if procedure == "UpdateMainboardVersion" else lines(1, "No Data Found")
    if procedure == "GetRobotData":
        return lines(0, "", dict(robot, SerialNumber=serial), ROBOT_DATA)
    if procedure == "GetPartInfo":
        return lines(0, "", robot, PART_INFO)
    if procedure == "GetRobotInfoDetails":
        return lines(0, "", dict(robot, Robot=serial), ROBOT_INFO)
    if procedure == "CheckStolenRobot":
        return lines(0, "", dict(robot, SerialNumber=serial, Stolen=bool(robot.get("Stolen"))), STOLEN)
    if procedure == "SetRobotInfoDetails":
        robot.update((name, value) for name, value in fields.items() if name in ROBOT_INFO)
    elif procedure in ("UpdateMainboardVersion", "UpdateParameters"):
        robot["MainboardSN"] = fields.get("MainboardSN", "")
        robot["MainboardVersion"] = fields.get("MainboardVersion", "")
    else:
        return lines(404, "Unknown procedure " + procedure)
    with open(data_file, "w") as f:
        json.dump(data, f, indent=2)
    if procedure == "UpdateParameters":
        return str(robot.get("SwVersion", ""))
    return "Mainboard version updated" if procedure == "UpdateMainboardVersion" else lines(0, "")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        fields = {name: values[0] for name, values in parse_qs(body, keep_blank_values=True).items()}
        text = answer(self.path.rstrip("/").split("/")[-1], fields).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(text)))
        self.end_headers()
        self.wfile.write(text)


HTTPServer(("localhost", int(sys.argv[1])), Handler).serve_forever()
