#!/bin/bash
echo "Sample Editor 1.0.0.101 started with: $@"
sleep 5
echo "Sample Editor exiting"
